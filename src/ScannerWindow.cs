/*
 * Looks up a food by the UPC from a camera barcode scan or from a code the user types. The code is
 * tried first in the local FoodDatabase, then on the server as BrandedFood objects, and last on
 * the Nutritionix item endpoint, with each empty stage handing on to the next. Results gather in
 * m_searchResults, and SearchComplete either opens a verify window on them or offers to create a
 * new food.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class ScannerWindow : UIState 
{
	public GameObject HelpPanel;

    private DeviceCameraController m_camera;
    private QRCodeDecodeController m_scanner;

	/// <summary>
	/// The server and Nutritionix callbacks share this list; each lookup clears it first, and it is
	/// then handed to the verify window.
	/// </summary>
	public List<BrandedFood> m_searchResults = new List<BrandedFood>();

    protected override void Awake()
    {
        base.Awake();
		
        m_camera = Camera.main.GetComponent<DeviceCameraController>();
        if (m_camera == null)
        {
            m_camera = Camera.main.gameObject.AddComponent<DeviceCameraController>();
		}
		else
		{
			m_camera.enabled = true;
		}
		
        m_scanner = m_camera.GetComponentInChildren<QRCodeDecodeController>();
		
		if (m_scanner == null)
		{
			Debug.LogError("YOU NEED TO ADD QRCodeDecodeController to the ScannerWindow!");
			PopFromStack();
		}
    }

    void Start()
    {
		// The decoder reports each finished scan to BarcodeScanned, and OnDestroy stops the
		// decoder and removes this handler.
		m_scanner.onQRScanFinished += BarcodeScanned;
		m_scanner.e_DeviceController = m_camera;
		m_scanner.StartWork ();
    }

	void OnDestroy()
	{
		m_scanner.StopWork();
		m_scanner.onQRScanFinished -= BarcodeScanned;
	}

	public void ManuallyEnterCode()
	{
		HideWhenSupressed = false;
		StringPopup popup = Toolbar.Instance.PushStringPopup("Enter UPC code");
		popup.OnClosedCallback = BarcodeScanned;
	}

    void BarcodeScanned(string upc)
	{
		HideWhenSupressed = true;
		IsLoading = true;
		LoadingMessage = "Searching for " + upc;
		
		// A 12-digit UPC-A code gets a leading zero to give the 13-digit EAN-13 form, so
		// 012345678905 is looked up as 0012345678905.
		if (upc.Length == 12)
		{
			upc = "0" + upc;
		}
		
		m_searchResults.Clear();
		
		BaseFood f = FoodDatabase.Instance.FindUPC(upc);
		
		if (f != null)
		{
			FoodExists(f);
		}
		else if (upc.Contains("www."))
		{
			PopFromStack();
			Toolbar.Instance.ShowMessage("It looks like you scanned a QR code. Please find the barcode and try again.", "OK", string.Empty);
		}
		else
		{
			Server.Instance.FindObjectByField("BrandedFood", "UniqueID", upc, delegate(List<string> serverIDs)
			{
				if (serverIDs.Count == 0)
				{
					SearchNutritionix(upc);
				}
				else
				{
					// Each ID is registered with its own callback and remaining counts them down,
					// so only the last callback decides: Nutritionix if none registered, otherwise
					// SearchComplete. With two IDs of which one fails, the last callback finds one
					// result and completes.
					int remaining = serverIDs.Count;
					Debug.LogError("Found " + remaining + " local search results.");
					foreach (string id in serverIDs)
					{
						BrandedFood food = new BrandedFood();
						food.ServerID = id;
						food.Register(delegate(SyncObject obj, bool failed)
						{
							if (!failed)
							{
								m_searchResults.Add(obj as BrandedFood);
							}
							remaining--;
							
							if (remaining == 0)
							{
								if (m_searchResults.Count == 0)
								{
									SearchNutritionix(upc);
								}
								else
								{
									SearchComplete(upc);
								}
							}
						});
					}
				}
			});
		}
    }
	
	void SearchNutritionix(string upc)
	{
		StartCoroutine(DoSearchNutritionix(upc));
	}

	IEnumerator DoSearchNutritionix(string upc)
	{
		string url = string.Format("https://api.nutritionix.com/v1_1/item?upc={0}&appId=YOUR_APP_ID&appKey=YOUR_APP_KEY", upc);
		WWW w = new WWW(url);
		yield return w;
		
		// On this path the results are still empty, so a network error ends in the offer to add
		// the food.
		if (w.error != null && w.error != string.Empty && w.error.Length > 0)
		{
			Debug.LogError("Nutritionix Error: " + w.error);
			SearchComplete(upc);
			yield break;
		}
		
		JSONClass parsedData = JSON.Parse(w.text) as JSONClass;
		if (parsedData == null)
		{
			Debug.LogError("Parsing data error!!");
			Debug.LogError(w.text);
			SearchComplete(upc);
			yield break;
		}
		
		BrandedFood newFood = new BrandedFood();
		newFood.ID = upc;
		newFood.DisplayName = parsedData["item_name"].Value;
		
		if (newFood.DisplayName == null || newFood.DisplayName == string.Empty)
		{
			SearchComplete(upc);
			yield break;
		}

		newFood.DisplayName = HtmlDecode(newFood.DisplayName);
		newFood.Calories = (int)parsedData["nf_calories"].AsFloat;
		newFood.Fat = parsedData["nf_total_fat"].AsFloat;
		newFood.Carbs = parsedData["nf_total_carbohydrate"].AsFloat;
		newFood.Fiber = parsedData["nf_dietary_fiber"].AsFloat;
		newFood.Protein = parsedData["nf_protein"].AsFloat;
        newFood.ServingSizeWeight = parsedData["nf_serving_size_qty"].AsFloat;
		newFood.ServingSizeLabelWeight = parsedData["nf_serving_size_unit"].Value;
		
		// A zero calorie value is rebuilt at 9 kcal per gram of fat and 4 per gram of protein and
		// of carbs less fiber; e.g. 10 g fat, 5 g protein, 30 g carbs and 5 g fiber give 90 + 20 +
		// 100 = 210.
		if (newFood.Calories == 0)
		{
			newFood.Calories = (int)(newFood.Fat * 9.0f + newFood.Protein * 4.0f + (newFood.Carbs - newFood.Fiber) * 4.0f);
		}
		
		
		newFood.Register(delegate(SyncObject obj, bool failed)
		{
			if (!failed)
			{
				m_searchResults.Add(obj as BrandedFood);
			}
			
			SearchComplete(upc);
		});
	}
	
	/// <summary>
	/// Button value 2 eats one portion of the existing food and 3 opens it in the nutrition editor;
	/// any other value only closes the scanner.
	/// </summary>
	void FoodExists(BaseFood f)
	{
		IsLoading = false;
		HideWhenSupressed = false;
		Popup p = Toolbar.Instance.ShowMessage("You already have " + f.DisplayName + " in your Food Grid. What would you like to do?", "OK", string.Empty);
		p.Setup("Cancel", "Eat Food", "Edit Food", delegate(int value)
		{
			HideWhenSupressed = true;
			PopFromStack();
			
			if (value == 2)
			{
				CalculatorWindow.Instance.EatFood(f, 1.0f);				
			}
			else if (value == 3)
			{
				NutritionEditorWindow w = Toolbar.Instance.PushNutritionEditor();
				w.EditedFood = f;
			}
			
		});
	}
	
	/// <summary>
	/// With no results it asks whether to add the food, and on value 2 opens the editor on a new
	/// CustomFood with a fresh GUID and this UPC, flagged to become a branded food; with results,
	/// the verify window replaces the scanner.
	/// </summary>
	void SearchComplete(string upc)
	{
		IsLoading = false;
		
		if (m_searchResults.Count == 0)
		{
			Toolbar.Instance.ShowYesNoDialog("This is a food we've never seen before, would you like to add it?", delegate(int value)
			{
				PopFromStack();
				if (value == 2)
				{
					CustomFood food = new CustomFood();
					food.ID = Guid.NewGuid().ToString();
					food.UPC = upc;
					NutritionEditorWindow w = Toolbar.Instance.PushNutritionEditor();
					w.EditedFood = food;
					w.CreateNewBrandedFood = true;
				}
			}, "UPC Not Found");
		}
		else
		{
			PopFromStack();			
			VerifyNutritionWindow w = Toolbar.Instance.PushVerifyNutritionWindow();
			w.LoadResults(m_searchResults);
		}
	}

	public void ToggleHelp()
	{
		HelpPanel.SetActive(!HelpPanel.activeInHierarchy);
	}

	
	public static string HtmlDecode(string value)
	{
		// "&amp;" is replaced first, so "&amp;lt;" becomes "<" instead of staying literal "&lt;".
		return value
			.Replace("&amp;", "&")
			.Replace("&lt;", "<")
			.Replace("&gt;", ">")
			.Replace("&quot;", "\"")
			.Replace("&apos;", "'")
			.Replace("&#39;", "'");
	}
}
