/*
 * Runs the help screen: it hides the banner ad while this state is uncovered, opens the info panel
 * for the current diet, opens the support site and builds support e-mails. MonitorErrorCheck runs
 * CheckForErrors as a nested coroutine behind a loading overlay. CheckForErrors reports only
 * through m_errorMessage and m_needsReboot, and MonitorErrorCheck reads those two fields
 * afterwards to pick one of three popups. The check loads every DayLog owned by the current Parse
 * user and deletes duplicates so one log remains per day. It then makes the user's DayCount and
 * CurrentDayID match the highest day found and saves the user; any change leads to a reboot
 * prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;

public class HelpMenu : UIState
{
	[SerializeField]
	public GameObject FAQButton;

	public GameObject KetoInfo;
	public GameObject PaleoInfo;
	public GameObject MacrosInfo;

	public void ShowFAQ(bool val)
	{
		m_skipGoals = val;
	}

	/// <summary>
	/// Once this state is on top again, the banner is hidden.
	/// </summary>
	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();
		BelmelorNative.Instance.AdsHideBanner();
	}

	/// <summary>
	/// When another state covers this one, the banner is shown again.
	/// </summary>
	protected override void OnSupression()
	{
		base.OnSupression();
		BelmelorNative.Instance.AdsShowBanner();
	}
	/// <summary>
	/// On every focus change, the banner is hidden again as long as this state is not covered.
	/// </summary>
	private void OnApplicationFocus(bool focused)
	{
		if(!Supressed)
		{
			BelmelorNative.Instance.AdsHideBanner();
		}
	}

	/// <summary>
	/// m_needsReboot and m_errorMessage are outputs of CheckForErrors, reset at its start and read
	/// by MonitorErrorCheck once it finishes.
	/// </summary>
	bool m_skipGoals = false;
	bool m_needsReboot = false;
	string m_errorMessage = string.Empty;

	/// <summary>
	/// Only one panel is activated and none is deactivated here; any AppID other than "Keto" or
	/// "Paleo" gets the macros panel.
	/// </summary>
	public void ShowDietInfo()
	{
		if ( UIManager.AppID == "Keto")
		{
			KetoInfo.SetActive(true);
		}
		else if (UIManager.AppID == "Paleo")
		{
			PaleoInfo.SetActive(true);
		}
		else
		{
			MacrosInfo.SetActive(true);
		}
	}

	public void PushAppTutorial()
	{
		IntroTutorial win = Toolbar.Instance.PushIntroTutorial();
		// A higher canvas sortingOrder draws later, so 120 puts the tutorial over canvases with a
		// lower order.
		win.GetComponent<Canvas>().sortingOrder = 120;
	}

	public void TutorialOver()
	{
		PopFromStack();

		Toolbar.Instance.ShowMessage("That's all for now! Just tap a food when you eat it and try not to go over your goals. Feel free to use the Contact Support button if you ever need help.","OK", string.Empty);
	}

	public void VisitSupportSite()
	{
		string url = string.Empty;
		// The value from the remote Parse config wins, and the built-in address is used only when
		// the key is absent.
		if(!ParseConfig.CurrentConfig.TryGetValue("WorkoutHelpSite",out url))
		{
			url = "https://helpdesk.example";
		}
		Application.OpenURL(url);
	}

	public void ContactSupport()
	{
		DoSendMail();
	}

	/// <summary>
	/// Choice 2 reboots; any other choice sends the support mail.
	/// </summary>
	void ProblemsCallback(int val)
	{
		if (val == 2)
		{
			UIManager.Reboot();
		}
		else
		{
			DoSendMail();
		}
	}

	void DoSendMail()
	{
		string id = FitnessUser.Instance.ServerID;
		// An empty server ID becomes "invalid" so the mail always carries some support ID.
		if (id == string.Empty) 
		{ 
			id = "invalid"; 
		}

		string body = UIManager.AppID + " " + UIManager.Version + "    Support ID: " + id +
			"    Device: " + UnityEngine.SystemInfo.deviceModel + "   " + UnityEngine.SystemInfo.operatingSystem + "<br><br>";

		// Only users whose DebugUser flag is set (the default is false) get the debug log appended
		// under a separator line.
		if(FitnessUser.Instance.Get<bool>("DebugUser",false))
		{
			body += "------------------ PLEASE SEND THE MESSGAE BELOW ----------<br><br>";
			body += FitnessUser.Instance.DebugLog;
		}

		string subject =  UIManager.AppID + " Support Request";
		// VIP users get a prefix, so "Keto Support Request" becomes "[VIP] Keto Support Request".
		if (LocalUser.Instance.HasVIP)
		{
			subject = "[VIP] " + subject;
		}
		
		BelmelorNative.Instance.MailSend("support@helpdesk.example", subject, body, true);
	}

	public IEnumerator MonitorErrorCheck()
	{
		IsLoading = true;
		LoadingMessage = "Please Wait...";
		yield return StartCoroutine(CheckForErrors());
		IsLoading = false;

		
		// An error message wins over a fix, and a fix wins over the offer to mail support.
		if(m_errorMessage != string.Empty)
		{
			Toolbar.Instance.ShowMessage("There was a problem checking for errors: " + m_errorMessage, "OK", string.Empty);
		}
		else if(m_needsReboot)
		{
			Popup pop = Toolbar.Instance.ShowMessage("We fixed some errors checking your account, the app will now reboot.","OK", string.Empty);
			pop.SelectionCallback = (obj) => { UIManager.Reboot(); };
		}
		else
		{
			Popup pop = Toolbar.Instance.ShowMessage("No common errors found. Press Okay to contact support.","OK", string.Empty);
			pop.SelectionCallback = (obj) => { DoSendMail(); };
		}
	}

	IEnumerator CheckForErrors()
	{
		m_needsReboot = false;
		m_errorMessage = string.Empty;

		// Holds the surviving log for each day number.
		Dictionary<int,DayLog> logCache = new Dictionary<int,DayLog>();

		ParseUser m_user = ParseUser.CurrentUser;
		if(m_user == null)
		{
			m_errorMessage = "No Account Found";
			yield break;
		}

		// The connection is checked only if the local user has a ConnectionMonitor; it is polled
		// each frame until done, and being offline or a ConnectTime above 5.0 ends the check with
		// an error.
		ConnectionMonitor monitor = LocalUser.Instance.GetComponent<ConnectionMonitor>();
		if(monitor)
		{
			monitor.CheckStatus();
			while(monitor.CheckingStatus)
			{
				yield return null;
			}
			if(!ConnectionMonitor.IsOnline || monitor.ConnectTime > 5.0f)
			{
				m_errorMessage = "Difficulty contacting servers";
				yield break;
			}
		}
		

		bool didFix = false;
		bool fatalError = false;

		int lastDay = 0;
		// toProcess starts at 1 so the wait loop below cannot end before the query callback sets
		// the real count; zero returned IDs set it to 0 and end the loop.
		int toProcess = 1;
		Server.Instance.FindObjectByField("DayLog","Owner",m_user,(List<string> serverIDs) =>
		{
			toProcess = serverIDs.Count;
			foreach(string id in serverIDs)
			{
				DayLog log = new DayLog();
				log.ServerID = id;
				// Each log loads separately, and its callback decrements the counter whether the
				// load failed or not.
				log.Register((SyncObject obj, bool failed) =>
				{
					toProcess--;
					if(failed)
					{
						m_errorMessage = "Server Error!";
						Debug.LogError("Error loading " + id);
						fatalError = true;
					}
					else
					{
						DayLog newLog = obj as DayLog;
						// For a duplicate day, the log with more foods is kept, and on a tie the
						// later CreatedAt is kept. For example, day-5 logs with 3 and 7 foods keep
						// the 7-food log and delete the other.
						if(logCache.ContainsKey(newLog.Day))
						{
							didFix = true;
							DayLog old = logCache[newLog.Day];
							if(newLog.FoodCount == old.FoodCount)
							{
								if(newLog.CreatedAt > old.CreatedAt)
								{
									logCache[newLog.Day] = newLog;
									old.Delete();
								}
								else
								{
									newLog.Delete();
								}
							}
							else if(newLog.FoodCount > old.FoodCount)
							{
								logCache[newLog.Day] = newLog;
								old.Delete();
							}
							else
							{
								newLog.Delete();
							}
						}
						else
						{
							logCache.Add(newLog.Day,newLog);
							// Only the first log for each day updates lastDay, which is enough
							// because duplicates share the same day number.
							if(newLog.Day > lastDay){ lastDay = newLog.Day; }
						}
					}
				});
			}
		});

		// This waits for every load callback; a failed load ends the check at once with "Server
		// Error!" already set.
		while (toProcess > 0)
		{
			yield return null;

			if(fatalError) 
			{
				yield break;
			}
		}
		yield return null;

		// lastDay stays 0 when no log had a positive Day, and then nothing is compared or changed.
		if(lastDay == 0)
		{
			yield break;
		}

		int expectedDay = int.Parse(m_user["DayCount"].ToString());
		// A mismatch in either field rewrites both to the highest day log, forces a data refresh
		// and saves the user.
		if(expectedDay != lastDay || m_user["CurrentDayID"].ToString() != logCache[lastDay].ServerID)
		{
			Debug.LogException(new System.Exception("CustomerService check fixed day log errors"));
			didFix = true;
			m_user["DayCount"] = lastDay;
			m_user["CurrentDayID"] = logCache[lastDay].ServerID;
			LocalUser.Instance.ForceDataRefresh = true;

			yield return null;
			// SaveAsync returns a Task, which is polled each frame because a coroutine cannot
			// await it; a faulted or cancelled save reports a server error and requests no reboot.
			System.Threading.Tasks.Task saveTask = m_user.SaveAsync();
			while (!saveTask.IsCompleted)
			{
				yield return null;
			}
			if(saveTask.IsFaulted || saveTask.IsCanceled)
			{
				m_errorMessage = "Server Error!";
				yield break;
			}
		}

		// A reboot is needed if duplicates were deleted or the user fields were rewritten.
		m_needsReboot = didFix;
	}
}
