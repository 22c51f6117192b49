/*
 * Drives the upgrade screen's loading state around store purchases. MakePurchase and
 * RestorePurchases show a loading message. The store manager's success and failure events,
 * subscribed in Start, clear it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class WorkoutUpgrade : UIState
{
	public Button TopButton;
	public Button BottomButton;
	public Button RestoreButton;

	bool failureShown;

	// Use this for initialization
	void Start()
	{
		RestoreButton.gameObject.SetActive(false);
		BelmelorStoreManager.Instance.OnPurchaseSuccess += Instance_OnSucceededPurchase;
		BelmelorStoreManager.Instance.OnPurchaseFail += Instance_OnPurchaseFail;
	}

	protected virtual void Instance_OnSucceededPurchase(object sender, EventArgs e)
	{
		// On success the buttons are disabled and the pro-dependent toolbar and banner are
		// refreshed. Closing the welcome message then sends the user to the workout grid or to
		// selection.
		TopButton.enabled = false;
		BottomButton.enabled = false;
		RestoreButton.enabled = false;
		WorkoutToolbar.Instance.CheckProAndIcons(false);
		IsLoading = false;
		WorkoutToolbar.Instance.ShowMessage("Welcome to Pro Workouts!", "OK", "Purchase Completed!").SelectionCallback = (int val) =>
        {
			IsLoading = false;
            WorkoutToolbar.Instance.PushWorkoutGridOrEditor();
		};

    }

    void Instance_OnPurchaseFail(object sender, EventArgs e)
	{
		IsLoading = false;
		// failureShown limits failures to one message per attempt; both MakePurchase and
		// RestorePurchases reset it.
		if(!failureShown)
		{
			WorkoutToolbar.Instance.ShowMessage("It looks like something went wrong, if problems persist please don't hestiate to contact Support.", "OK", "Purchase Failed");
			failureShown = true;
		}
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
		failureShown = false;
		LoadingMessage = "Making purchase...";
		IsLoading = true;
	}

	public void RestorePurchases()
	{
		failureShown = false;
		LoadingMessage = "Restoring purchase...";
		IsLoading = true;
	}

}
