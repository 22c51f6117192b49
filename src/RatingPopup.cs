/*
 * Lets the user pick a star rating and routes the outcome: low ratings ask for a written
 * suggestion, high ratings register the rating and then offer to open the store page. Each outcome
 * moves LocalUser's RateMeDate forward, and ShouldShowPopup compares that date with now to decide
 * whether to prompt again. Dialogs go through Toolbar when it exists, otherwise through
 * SplashManager. Start keeps the link whose AppName equals UIManager.AppID, and m_link stays null
 * if none matches.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RatingPopup : UIState {
	
	public Image[] Stars;
	public Button SubmitButton;
	
	public Color SelectedColor = Color.yellow;
	public int NotNowDays = 3;
	/// <summary>
	/// Holds the zero-based star index from StarSelected; registered results add one, so index 4 is
	/// sent as 5 stars.
	/// </summary>
	int m_lastRating = 0;
	
	public RatingLinks[] Links;
	private RatingLinks m_link;
	
	void Start()
	{
		foreach (RatingLinks link in Links)
		{
			if (link.AppName == UIManager.AppID)
			{
				m_link = link;
			}
		}
	}
	
	/// <summary>
	/// Stars up to and including the index are coloured and the rest go white; for example, index 2
	/// of five colours stars 0 to 2.
	/// </summary>
	public void StarSelected(int index)
	{
		m_lastRating = index;
		
		for (int i = 0; i < Stars.Length; i++)
		{
			if (i <= index)
			{
				
				Stars[i].color = SelectedColor;
			}
			else
			{
				Stars[i].color = Color.white;
			}
			
		}
		
		SubmitButton.interactable = true;
	}
	
	public void Submit()
	{
		// Index zero is handled as no rating and defers the prompt by 30 days.
		if (m_lastRating == 0)
		{
			AskMeLater();
			return;
		}

		PopToDefault();
		
		// After the zero check, indices 1 to 3 take the suggestion path and defer the prompt a
		// year; index 4 and above register the rating at once.
		if (m_lastRating < 4)
		{
			LocalUser.Instance.RateMeDate = DateTime.Now.AddDays(365);
			StringPopup popup;
			if (Toolbar.Instance != null)
			{
				popup = Toolbar.Instance.PushStringPopup("What can we do to give you a 5 star experience?");
				popup.OnClosedCallback = SuggestionEntered;
				popup.OnCancelledCallback = AskMeLater;
			}
			else if (SplashManager.Instance != null)
			{
				popup = SplashManager.Instance.PushStringPopup("What can we do to give you a 5 star experience?");
				popup.OnClosedCallback = SuggestionEntered;
				popup.OnCancelledCallback = AskMeLater;
			}
		}
		else
		{
			RatingResult result = new RatingResult(m_lastRating+1, "");
			result.Register();
			
			RequestUserRate();
		}
	}
	
	private void RequestUserRate()
	{
		LocalUser.Instance.RateMeDate = DateTime.Now.AddDays(30);
		if (Toolbar.Instance != null)
		{
			Toolbar.Instance.ShowYesNoDialog("Will you take a moment to help others find us by rating the app in the store?", Result, "");
		}
		else if (SplashManager.Instance != null)
		{
			SplashManager.Instance.ShowYesNoDialog("Will you take a moment to help others find us by rating the app in the store?", Result, "");
		}
	}
	
	void Result(int val)
	{
		LocalUser.Instance.RateMeDate = DateTime.Now.AddDays(365);
		// Button id 2 is Yes, matching Popup.DesiredButton. Any answer pushes the prompt out a
		// year.
		if (val == 2)
		{
			string uri = "market://details?id=" + m_link.AndroidPackage;
		    Application.OpenURL (uri);
		}
	}
	
	public void AskMeLater()
	{
		LocalUser.Instance.RateMeDate = DateTime.Today.AddDays(30);
		PopFromStack();
	}
	
	void SuggestionEntered(string suggest)
	{
		LocalUser.Instance.RateMeDate = DateTime.Now.AddDays(365);
		RatingResult result = new RatingResult(m_lastRating+1, suggest);
		result.Register(Done);
	}
	
	/// <summary>
	/// Runs after the suggestion is registered, whatever failed reports. Index 1 or 2 gets a
	/// thank-you message, and index 3 moves on to the store prompt.
	/// </summary>
	void Done(SyncObject obj, bool failed)
	{
		LocalUser.Instance.RateMeDate = DateTime.Now.AddDays(365);
		if (m_lastRating < 3)
		{
			PopToDefault();
			if (Toolbar.Instance != null)
			{
				Toolbar.Instance.ShowMessage( "Thank you for your feedback. Please don't ever hesitate to use the Contact Support button if you need help or have more suggestions.",  "Close", "");
			}
			else if (SplashManager.Instance != null)
			{
				SplashManager.Instance.ShowMessage( "Thank you for your feedback. Please don't ever hesitate to use the Contact Support button if you need help or have more suggestions.",  "Close", "");
			}
		}
		else
		{
			RequestUserRate();
		}
	}
	
	/// <summary>
	/// On the first call, while RateMeDate is unset, it schedules the prompt five days out and
	/// returns true only for one product name with exactly one food log entry. After that it
	/// returns true once the date has passed and moves the date five days ahead at the same time.
	/// </summary>
	public static bool ShouldShowPopup()
	{
		DateTime rateDate = LocalUser.Instance.RateMeDate;
		
		if (rateDate == DateTime.MinValue)
		{
			LocalUser.Instance.RateMeDate = DateTime.Today.AddDays(5);
			
			if (Application.productName == "Fasting" && FoodLogManager.Instance.GetLogCount() == 1)
			{
				return true;
			}
			
			return false;
		}
		bool ok = rateDate < DateTime.Now;
		
		if (ok)
		{
			Debug.LogError("Remind date is " + rateDate.ToShortDateString());
			LocalUser.Instance.RateMeDate = DateTime.Today.AddDays(5);
		}
		return ok;
	}
}

public class RatingResult : SyncObject
{
	/// <summary>
	/// Reads Stars and Suggestion through their getters and writes them back, so both keys are set
	/// on the record.
	/// </summary>
	public RatingResult() 
	{
		this.PublicRead = false;
		this.PublicWrite = false;
		
		this.Stars = this.Stars;
		this.Suggestion = this.Suggestion;
		this.AppName = Application.productName;
		this.Set("Version", Application.version);
	}
	
	public RatingResult(int stars, string suggestion)
	{
		this.PublicRead = false;
		this.PublicWrite = false;
		
		this.Stars = stars;
		this.Suggestion = suggestion;
		this.AppName = Application.productName;
		this.Set("Version", Application.version);
	}
	
	public int Stars
	{
		get { return (int)this.Get("Stars", 0); }
		set { this.Set("Stars", value); }
	}
	
	public string Suggestion
	{
		get { return (string)this.Get("Suggestion", ""); }
		set { this.Set("Suggestion", value); }
	}
	
	public string AppName
	{
		get { return (string)this.Get("AppName", ""); }
		set { this.Set("AppName", value); }
	}
}
