/*
 * Shows the progress and result of store purchases and restores in a UIState window. Start
 * subscribes its handlers to the store manager's start, success, fail and restore-complete events,
 * and OnDestroy removes them; both skip when no store manager exists. Start handlers turn on the
 * loading state. Success shows the thank-you text and the OK button and marks the window to close
 * on OK, while failure shows a toolbar message. Restore completion reports whether a Pro or VIP
 * purchase is present.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class IAPWindow : UIState
{
    public Text StatusMessage;
    public Button OkayButton;
    public string SuccessMessage = "Thank you for your purchase!";
    public string FailMessage = "Something went wrong, please try again.";
    /// <summary>
    /// Set by a successful purchase so that HideStatus pops the window.
    /// </summary>
    private bool m_closeOnOK = false;

    // Use this for initialization
    protected virtual void Start()
    {
        if (BelmelorStoreManager.Instance == null)
        {
            return;
        }

        BelmelorStoreManager.Instance.OnPurchaseStart += BelmelorStoreManager_Instance_OnPurchaseStart;
        BelmelorStoreManager.Instance.OnRestoreStart += BelmelorStoreManager_Instance_OnRestoreStart;

        BelmelorStoreManager.Instance.OnPurchaseFail += BelmelorStoreManager_Instance_OnPurchaseFail;
        BelmelorStoreManager.Instance.OnPurchaseSuccess += BelmelorStoreManager_Instance_OnPurchaseSuccess;

        BelmelorStoreManager.Instance.OnRestoreComplete += BelmelorStoreManager_Instance_OnRestoreEnd;
    }

    void OnDestroy()
    {
        if (BelmelorStoreManager.Instance == null)
        {
            return;
        }

        // Removing the same handlers keeps the store manager from calling into this destroyed
        // window.
        BelmelorStoreManager.Instance.OnPurchaseStart -= BelmelorStoreManager_Instance_OnPurchaseStart;
        BelmelorStoreManager.Instance.OnRestoreStart -= BelmelorStoreManager_Instance_OnRestoreStart;

        BelmelorStoreManager.Instance.OnPurchaseFail -= BelmelorStoreManager_Instance_OnPurchaseFail;
        BelmelorStoreManager.Instance.OnPurchaseSuccess -= BelmelorStoreManager_Instance_OnPurchaseSuccess;

        BelmelorStoreManager.Instance.OnRestoreComplete -= BelmelorStoreManager_Instance_OnRestoreEnd;
    }

    protected virtual void BelmelorStoreManager_Instance_OnPurchaseSuccess(object sender, EventArgs e)
    {
        PopFromStack();
        m_closeOnOK = true;
        StatusMessage.text = SuccessMessage;
        OkayButton.gameObject.SetActive(true);
        OkayButton.interactable = true;
        IsLoading = false;
    }

    protected virtual void BelmelorStoreManager_Instance_OnPurchaseFail(object sender, EventArgs e)
    {
        IsLoading = false;
        Toolbar.Instance.ShowMessage(FailMessage, "OK", string.Empty);
        OkayButton.gameObject.SetActive(true);
        OkayButton.interactable = true;
    }

    protected virtual void BelmelorStoreManager_Instance_OnRestoreStart(object sender, EventArgs e)
    {
        IsLoading = true;
        LoadingMessage = "Checking for previous purchases.";
        // After one second ShowButton ends the loading state and reveals OK, whether or not the
        // restore has finished.
        Invoke("ShowButton", 1.0f);
    }

    protected virtual void BelmelorStoreManager_Instance_OnRestoreEnd(object sender, EventArgs e)
    {
        IsLoading = false;
        PopFromStack();

        // Success is judged by the local user's Pro or VIP flag after the restore, not by the
        // event arguments.
        if (LocalUser.Instance.HasPro || LocalUser.Instance.HasVIP)
        {
            Toolbar.Instance.ShowMessage("Your purchases have been applied, thank you!", "OK", string.Empty);
        }
        else
        {
            Toolbar.Instance.ShowMessage("We couldn't find any purchases made under this Apple ID.", "OK", string.Empty);
        }
    }

    protected virtual void BelmelorStoreManager_Instance_OnPurchaseStart(object sender, EventArgs e)
    {
        IsLoading = true;
        LoadingMessage = "Contacting the app store...";
    }

    void ShowButton()
    {
        IsLoading = false;
        // Guards against the window or button having been destroyed before the delayed call runs.
        if (this != null && OkayButton != null)
        {
            OkayButton.gameObject.SetActive(true);
        }
    }

    public void HideStatus()
    {
        // Resets the status text for the next attempt; the window is popped only after a
        // successful purchase.
        StatusMessage.text = "Contacting App Store...";
        OkayButton.gameObject.SetActive(false);
        IsLoading = false;
        if (m_closeOnOK)
        {
            PopFromStack();
        }
    }
}
