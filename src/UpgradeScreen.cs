/*
 * Upgrade screen that listens to the store's purchase events. A successful purchase disables its
 * buttons, reveals the toolbar icons and, once the message is confirmed, routes to the fast or
 * select screen. A failed purchase shows an error message.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeScreen : UIState
{
    public Button TopButton;
    public Button BottomButton;
    public Button RestoreButton;

    // Use this for initialization
    void Start()
    {
        // The restore button is hidden from the start, and the store's success and failure events
        // are subscribed here.
        RestoreButton.gameObject.SetActive(false);
        BelmelorStoreManager.Instance.OnPurchaseSuccess += Instance_OnSucceededPurchase;
        BelmelorStoreManager.Instance.OnPurchaseFail += Instance_OnPurchaseFail;
    }

    protected virtual void Instance_OnSucceededPurchase(object sender, System.EventArgs e)
    {
        TopButton.enabled = false;
        BottomButton.enabled = false;
        RestoreButton.enabled = false;

        SplashManager.Instance.EnsureIconsVisible();

        // IsLoading is cleared and the route to the fast or select screen happens only after the
        // user answers the message.
        SplashManager.Instance.ShowMessage("Purchase Completed! Welcome to Pro Fasting!", "OK").SelectionCallback = (val) =>
        {
            SplashManager.Instance.PushFastOrSelect();
            IsLoading = false;
        };
    }

    private void Instance_OnPurchaseFail(object sender, System.EventArgs e)
    {
        SplashManager.Instance.ShowMessage("It looks like something went wrong, if problems persist please don't hestiate to contact Support.", "OK");
    }

    protected override void OnSupression()
    {
        base.OnSupression();
    }

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();
    }

    public void MakePurchase()
    {
        Debug.LogError("Purchase Made!");
    }

    public void RestorePurchases()
    {
        Debug.LogError("Purchases Restored!");
    }

}
