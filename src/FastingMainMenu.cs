/*
 * Builds the fasting main menu: a grid of buttons linking to other apps, plus handlers for
 * settings, support, scene switching and deleting every fast record. On first start it asks the
 * server for every AppLink whose ID differs from this app's. It registers each result and waits
 * for that link's icon file, then adds the link to a static list and rebuilds the grid. Because
 * the list is static it outlives the menu, so later menus skip the query and build buttons
 * straight from it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class FastingMainMenu : UIState
{
	public RectTransform ParentGrid;
	public RectTransform SwitchAppsButton;
	public LinkButton LinkButtonPrefab;
	public Text VersionText;

	List<LinkButton> m_buttons = new List<LinkButton>();
	SplashManager m_SplashManager;
	/// <summary>
	/// Shared by every menu instance and never cleared here, so links fetched once are reused by
	/// menus created later.
	/// </summary>
	static List<AppLink> s_apps = new List<AppLink>();

	void Start()
	{
		if (s_apps.Count == 0) RefreshDatabase();
		else RefreshApps( );
	
		VersionText.text = UIManager.Version;

		m_SplashManager = SplashManager.Instance;
		
		CheckForAppSwitch( );
	}

	void CheckForAppSwitch( )
	{
		if (Application.productName == "Fasting")
		{
			SwitchAppsButton.gameObject.SetActive(false);
		}
		else
		{
			SwitchAppsButton.GetComponentInChildren<Text>().text = "Back to Stupid Simple " + Application.productName;
		}
	}

	void RefreshDatabase()
	{
		QueryPair pair = new QueryPair("ID", UIManager.AppID, QueryPair.QueryType.NotEqual );
		Server.Instance.FindObjectByField( "AppLink", pair, QueryComplete);

	}

	void QueryComplete(List<string> results)
	{
		foreach (string serverID in results)
		{
			AppLink link = new AppLink();
			link.ServerID = serverID;

			link.Register(LinkLoaded);
		}
	}

	void LinkLoaded(SyncObject obj, bool failed)
	{
		// A failed load is dropped without notice; the link never reaches s_apps, so no button is
		// made for it.
		if (failed)
		{
			return;
		}

		AppLink link = obj as AppLink;
		// The link joins s_apps only once its icon file is ready, so buttons appear one at a time
		// as icons arrive.
		link.Icon.OnFileReady += delegate(object sender, System.EventArgs e)
		{
			s_apps.Add(link);

			RefreshApps();
		};

		link.Icon.Request();
	}


	void RefreshApps()
	{
		foreach (AppLink app in s_apps)
		{
			// RefreshApps runs after every icon arrives and rescans the whole list, so this ID
			// check keeps each app to one button.
			if (!HasLinkButton(app.ID))
			{
				LinkButton button = Instantiate(LinkButtonPrefab);
				button.transform.SetParent(ParentGrid);
				// Resetting scale and position after SetParent keeps the prefab at its normal size
				// within the grid's layout.
				button.transform.localScale = Vector3.one;
				button.transform.localPosition = Vector3.zero;

				button.Link = app;
				m_buttons.Add(button);
			}
		}
	}

	bool HasLinkButton(string id)
	{
		foreach (LinkButton button in m_buttons)
		{
			if (button.Link.ID == id)
				return true;
		}

		return false;
	}
	public void TappedSettings()
	{
		m_SplashManager.PushSettingsMenu();
	}

	public void TappedDeleteAllFasts()
	{
		string message = "Delete all fasts?";
		string title = "Once deleted, these fasting records cannot be recovered.";

		m_SplashManager.ShowYesNoDialog(title, ActivateFastDeletion, message);
	}

	private void ActivateFastDeletion(int response_)
	{
		// Only a response of 2 starts deletion; any other value leaves the records untouched.
		if (response_ == 2)
		{
			List<FastLog> logs = FastLogManager.Instance.GetAll();
			IsLoading = true;
			LoadingMessage = "Deleting fasting records, please wait...";
			// DeleteAllData is called once per log, and at least once, so with N logs it runs N
			// times and each callback clears IsLoading.
			for(int index = Mathf.Max(logs.Count - 1, 0); index >= 0; index--)
			{
				FastLogManager.Instance.DeleteAllData((bool success) =>
				{
					if (success)
					{
						LocalUser.Instance.TotalFavoriteFasts = 0;
						if (FastLogManager.Instance.LatestLog != null)
						{
							FastLogManager.Instance.LatestLog.FastActive = false;
						}
					}
					else
					{
						SplashManager.Instance.ShowMessage("An error occured. Please try again or contact support if problems persist.", "OK", string.Empty);
					}
					IsLoading = false;
				}
				);
			}

		}
	}

	public void TappedCustomerSupport()
	{
		m_SplashManager.PushCustomerSupport();
	}

	public void ChangeScenes()
	{
		SceneManager.LoadScene(1);
	}

	protected override void OnSupression()
	{
		base.OnSupression();
	}

	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();
	}
}
