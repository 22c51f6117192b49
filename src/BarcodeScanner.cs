/*
 * Turns a scanned barcode into a food record and opens a nutrition window for it. Awake adds a
 * camera controller to the main camera, and Start hands it to the decode controller and subscribes
 * to finished scans. A scan is shown one frame later and looked up on the server by ID, where each
 * returned ID is registered as a BrandedFood and counted down in ServerFoodReady. With no IDs, a
 * 12-digit code is retried with a leading zero, and any other code goes to an external web API.
 * Completion runs through ShowSearchResults or BarcodeNotFound, which clear loading and pop this
 * state before pushing the next window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using SimpleJSON;

public class BarcodeScanner : UIState
{
    public Text CodeDisplay;
    
    /// <summary>
    /// The last code searched. After zero-padding it holds the padded form, so the web lookup and
    /// new records use 13 digits.
    /// </summary>
    string m_upc = string.Empty;

    /// <summary>
    /// The number of Register callbacks still outstanding.
    /// </summary>
    int m_expectedCount;
    /// <summary>
    /// Results build up across lookups, and only ShowSingleResult clears them.
    /// </summary>
    List<BrandedFood> m_searchResults = new List<BrandedFood> ();
    DeviceCameraController m_camera;
    QRCodeDecodeController m_scanner;

	/// <summary>
	/// The camera component must exist before Start passes it to the scanner.
	/// </summary>
	protected override void Awake()
    {
        m_camera = Camera.main.gameObject.AddComponent<DeviceCameraController>();
    }

    public void Start()
    {
        m_scanner = GetComponent<QRCodeDecodeController> ();
        if( m_scanner == null  )
        {
            Debug.LogError( "YOU NEED TO ADD QRCodeDecodeController to this object!" );
        }
        m_scanner.onQRScanFinished += BarcodeScanned;
        m_scanner.e_DeviceController = m_camera;
    }

    /// <summary>
    /// Undoes Start and Awake: stops decoding, unsubscribes, detaches the camera and destroys the
    /// component added to the main camera.
    /// </summary>
    private void OnDestroy()
    {   
        m_scanner.StopWork ();
        m_scanner.onQRScanFinished -= BarcodeScanned;
        m_scanner.e_DeviceController = null;
        Destroy(m_camera);
    }

    protected override void OnSupression()
    {
        base.OnSupression();
    }

    void BarcodeScanned( string code )
    {
        StartCoroutine( HandleCodeScan ( code ) );
    }   

    IEnumerator HandleCodeScan( string upc )
    {
        // Waits one frame, so the scan is handled in a coroutine rather than inside the scanner's
        // callback.
        yield return null;
        Debug.LogError( upc );
        CodeDisplay.text = upc;
        FindFood (upc);
    }

    void FindFood( string upc )
    {
        IsLoading = true;
        LoadingMessage = "Searching for " + upc;
        m_upc = upc;
        Server.Instance.FindObjectByField("BrandedFood", "ID", upc, FoodQueryComplete);
    }

    void FoodQueryComplete( List<string> results )
    {
        // The count is set before any Register call, so every callback decrements from the full
        // total.
        m_expectedCount = results.Count;
        foreach( string id in results )
        {
            BrandedFood food = new BrandedFood ();
            food.ServerID = id;
            food.Register (ServerFoodReady);
        }

        if (results.Count == 0)
        {
            // A 12-digit code such as 012345678905 is retried as 0012345678905. The padded code
            // has 13 digits, so a second empty result goes to the web lookup instead of looping.
            if (m_upc.Length == 12) {
                m_upc = "0" + m_upc;
                FindFood (m_upc);
            } else {
                StartCoroutine (SearchViaNutritionix (m_upc));
            }
        }
    }

    public static string HtmlDecode(string value)
    {
        // Only these six entities are decoded. Because &amp; is replaced first, "&amp;lt;" ends up
        // as "<".
        return value
            .Replace("&amp;", "&")
            .Replace("&lt;", "<")
            .Replace("&gt;", ">")
            .Replace("&quot;", "\"")
            .Replace("&apos;", "'")
            .Replace("&#39;", "'");
    }

    void ServerFoodReady( SyncObject appObj, bool failed )
    {
        // Failed loads count down too, so one failure cannot stop completion.
        m_expectedCount--;
        if( failed == false )
        {
            BrandedFood food = appObj as BrandedFood;
            m_searchResults.Add( food );
        }

        (appObj as BrandedFood).IsDeleted = false;

        // This runs once, when the last outstanding callback arrives, and shows either the results
        // or the editor.
        if (m_expectedCount <= 0)
        {
            if (m_searchResults.Count == 0)
            {
                BarcodeNotFound ();
            }
            else
            {
                ShowSearchResults ();
            }
        }
    }

    public void ToggleLight()
    {
    }

    /// <summary>
    /// A request error or an empty item_name falls back to BarcodeNotFound, while an unparsable
    /// response returns to the default state instead. The fields are copied from the JSON, and the
    /// food is registered and then polled each frame until it is registered and not syncing.
    /// </summary>
    public IEnumerator SearchViaNutritionix(string upc)
    {
        string url = string.Format ("https://api.nutritionix.com/v1_1/item?upc={0}&appId=YOUR_APP_ID&appKey=YOUR_APP_KEY", upc);
        WWW w = new WWW (url);
        yield return w;
        if( w.error != null && w.error != string.Empty && w.error.Length > 0)
        {
            Debug.LogError ("Nutritionix Error: " + w.error);
            BarcodeNotFound ();
            yield break;
        }

        JSONClass parsedData = JSON.Parse (w.text) as JSONClass;
        if( parsedData == null )
        {
            Debug.LogError ("Parsing data error!!");
            Debug.LogError (w.text);
            PopToDefault ();
            yield break;
        }

        BrandedFood newFood = new BrandedFood ();
        newFood.ID = m_upc;
        newFood.DisplayName = parsedData ["item_name"].Value;
        if (newFood.DisplayName == null || newFood.DisplayName == string.Empty ) {
            BarcodeNotFound ();
            yield break;
        }

        newFood.DisplayName = HtmlDecode (newFood.DisplayName);
        newFood.Calories = parsedData ["nf_calories"].AsInt;
        newFood.Fat = parsedData ["nf_total_fat"].AsFloat;
        newFood.Carbs = parsedData ["nf_total_carbohydrate"].AsFloat;
        newFood.Fiber = parsedData ["nf_dietary_fiber"].AsFloat;
        newFood.Protein = parsedData ["nf_protein"].AsInt;
        newFood.ServingSizeWeight = parsedData ["nf_serving_size_qty"].AsInt;
        newFood.ServingSizeLabelWeight = parsedData ["nf_serving_size_unit"].Value;
        newFood.Register ();
        // Polls once per frame, with no time limit.
        while (newFood.Registered == false || newFood.Syncing == true)
        {
            yield return null;
        }

        ShowSingleResult (newFood);
    }

    public void ShowSingleResult(BrandedFood food)
    {
        // Replaces any earlier results, so only this food is shown.
        m_searchResults.Clear ();
        m_searchResults.Add (food);
        ShowSearchResults ();
    }

    public void ShowSearchResults()
    {
        IsLoading = false;
        PopFromStack ();

        bool hasStuff = false;
        foreach (BrandedFood food in m_searchResults) {
            // A food counts as having data if its calories, fat, carbs or protein is nonzero or
            // Verified is above 1. If any result has data, the verify window opens; otherwise the
            // editor opens on the first result.
            if (food.Calories != 0 || food.Fat != 0.0f || food.Carbs != 0.0f || food.Protein != 0.0f || food.Verified > 1) {
                hasStuff = true;
            }
        }

        if (hasStuff == true) {
            VerifyNutritionWindow vnw = Toolbar.Instance.PushVerifyNutritionWindow ();
        } else {
            NutritionEditorWindow nw = Toolbar.Instance.PushNutritionEditor ();
            nw.EditedFood = m_searchResults [0];
            Toolbar.Instance.ShowMessage ("This is a food we've never seen before. Please take a moment to enter the nutrition information and make our app better!", "OK");
        }
    }

    /// <summary>
    /// Opens the editor on a new blank food whose only value is the scanned code.
    /// </summary>
    public void BarcodeNotFound()
    {
        IsLoading = false;
        PopFromStack ();
        BrandedFood food = new BrandedFood ();
        food.ID = m_upc;
        NutritionEditorWindow nw = Toolbar.Instance.PushNutritionEditor ();
        nw.EditedFood = food;
    }
}
