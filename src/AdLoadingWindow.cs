/*
 * Counts down from 8 seconds on screen, then loads an interstitial ad and closes itself 2 seconds
 * later. The StatusMessage text found at unsuppress time serves as a format string whose {0}
 * receives the whole seconds left. The countdown pauses while a store purchase is in progress.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AdLoadingWindow : IAPWindow
{
	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();

		// The text is kept as the template before the first format replaces it; e.g. 8.0 seconds
		// left shows 8.
		m_statusText = StatusMessage.text;
		StatusMessage.text = string.Format( m_statusText, Mathf.FloorToInt( m_timeAlive) );
		Debug.LogError( "Ad unsupressed!!" );
	}


	protected override void OnSupression()
	{
		base.OnSupression();
		Debug.LogError( "SUPRESSION!!" );
	}

	protected override void BelmelorStoreManager_Instance_OnPurchaseFail(object sender, EventArgs e)
	{
		base.BelmelorStoreManager_Instance_OnPurchaseFail( sender, e );
		m_pause = false;
	}

	protected override void BelmelorStoreManager_Instance_OnPurchaseStart(object sender, EventArgs e)
	{
		base.BelmelorStoreManager_Instance_OnPurchaseStart( sender, e );
		// A purchase start pauses the countdown, and success or failure resumes it.
		m_pause = true;
	}

	protected override void BelmelorStoreManager_Instance_OnPurchaseSuccess(object sender, EventArgs e)
	{
		base.BelmelorStoreManager_Instance_OnPurchaseSuccess( sender, e );
		m_pause = false;
	}

	protected void Update()
	{
		if ( m_pause )
		{
			return;
		}

		m_timeAlive -= Time.deltaTime;
		StatusMessage.text = string.Format( m_statusText, Mathf.FloorToInt(m_timeAlive) );

		// Once below zero the ad is shown a single time because the pause flag stops further
		// updates; e.g. 0.3 shows 0, while -0.1 floors to -1 on this frame.
		if ( m_timeAlive < 0 )
		{
			ShowAd();
			m_pause = true;
		}
	}

	public void ShowAd()
	{
		BelmelorNative.Instance.AdsLoadInterstitial();

		// Interaction is disabled during the 2 second wait before the window pops.
		base.GetComponent<CanvasGroup>().interactable = false;
		Invoke( "PopFromStack", 2.0f );
	}
	private bool m_pause = false;
	private float m_timeAlive = 8.0f;
	private string m_statusText = string.Empty;
}
