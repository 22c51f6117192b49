/*
 * Shows the purchase screen with offer panels chosen by what the local user already owns, and lets
 * the user toggle two info panels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class IAPMenu : IAPWindow
{
    public RectTransform ProDietParent;
    public RectTransform FastUpgradeParent;
    public RectTransform ProDietFastParent;

    public RectTransform DietMoreInfo;
    public RectTransform DietFastMoreInfo;

	protected override void Start()
	{
		base.Start();
		// With Pro but not fasting Pro, only the upgrade panel shows; in every other case,
		// including owning both, the two diet offers show and the upgrade panel is hidden.
		if(LocalUser.Instance.HasPro && !LocalUser.Instance.HasFastingPro)
		{//Only thing left to buy is fasting upgrade. Move hud buttons around
			ProDietParent.gameObject.SetActive(false);
			ProDietFastParent.gameObject.SetActive(false);
			FastUpgradeParent.gameObject.SetActive(true);
		}
		else
		{
			ProDietParent.gameObject.SetActive(true);
			ProDietFastParent.gameObject.SetActive(true);
			FastUpgradeParent.gameObject.SetActive(false);
		}
	}

	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();
	}

    public void CreateAccount()
    {
		// This menu is popped first, so the account menu replaces it instead of stacking on top.
		PopFromStack();
        Toolbar.Instance.PushAccountMenu();
    }

    public void MoreInfo_ProDiet(bool activate_)
    {
        DietMoreInfo.gameObject.SetActive(activate_);
    }
    public void MoreInfo_ProDietFast(bool activate_)
    {
        DietFastMoreInfo.gameObject.SetActive(activate_);
    }
}
