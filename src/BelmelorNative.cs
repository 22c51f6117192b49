/*
 * Wraps several native Android services for a Unity app in one singleton MonoBehaviour: scheduled
 * local notifications, AdMob banner, interstitial and rewarded ads, camera and gallery image
 * picking, saving to the gallery, support mail, runtime permissions and native date, time and list
 * pickers. Awake first picks the entry in myApps whose name matches the product name, then starts
 * each plugin, so ad unit IDs are known before any ad loads. Picked images reach callers through
 * ImagePickerDelegate and rewards through OnRewardedCallback; both keep the last callback given.
 * PermissionIsGranted records lastPermissionCalled, which OnApplicationFocus reads to reopen the
 * gallery after the app regains focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using SimpleJSON;
using NativeGalleryNamespace;

public class BelmelorNative : MonoBehaviour {

//Local notifications and common things.

	public delegate bool AllowAdsFunction();
	public delegate void ImageDataReceived(Texture2D result);
	public enum PickerType { CustomPicker, DatePicker, TimePicker, DateAndTimePicker }
	public delegate void ValueRewardedFunction(Reward reward);

	private const string FullClassName = "com.hippogames.simpleandroidnotifications.Controller";
	private const string MainActivityClassName = "com.unity3d.player.UnityPlayerActivity";
	private static BelmelorNative _instance;
	[Header("AdMob")]
	public bool LoadInterstialOnStartup;
	public bool LoadRewardOnStartup;
	private BannerView m_bannerView;
	private InterstitialAd m_interstitial;
	public AdPosition BannerLocation = AdPosition.Bottom;

	[System.Serializable]
	public struct CoreAppInfo
	{
		public string m_appName;
		public string m_iOSAppID;
		public string m_androidAppID;

		public string m_iOSBanner;
		public string m_iOSInterstital;
		public string m_iOSReward;

		public string m_androidBanner;
		public string m_androidInterstitial;
		public string m_androidReward;

		[SerializeField]
		public List<IAPProduct> m_AppProducts;
	}

	/// <summary>
	/// Filled by InitAppInfo; if no entry in myApps matches the product name, every ID in it stays
	/// null.
	/// </summary>
	private CoreAppInfo MyAppInformation;

	[Header("Core App Information")]
	[SerializeField]
	public List<CoreAppInfo> myApps;

	#region ImagePicker Parts

	public ImageDataReceived ImagePickerDelegate;

	private AndroidJavaObject androidObject;
	private AndroidJavaObject unityObject;

#endregion

#region Permissions Manager parts
	private const string PackageName = "net.sanukin.PermissionManager";
	public enum Permissions
	{
		None = 0,
		CameraPermission,
		ImagesPickPermission,
		ImagesSavePermission
	}

	private Permissions lastPermissionCalled = Permissions.None;

	/// <summary>
	/// Permissions already handled by OnApplicationFocus; it is never cleared, so each permission
	/// triggers that follow-up at most once for this component's life.
	/// </summary>
	private List<Permissions> DoubleCalledPermissions = new List<Permissions>();

#endregion

#region LocalNotifications Parts
	private void InitLocalNotificationsPlugin() {}

	/// <summary>
	/// Id is random in [0, int.MaxValue) and is returned so the caller can tell notifications
	/// apart; small icon and colour are fixed here.
	/// </summary>
	public int LocalNotificationSend(TimeSpan delay, string title, string message)
	{
		var notificationParams = new NotificationParams
		{
			Id = UnityEngine.Random.Range(0, int.MaxValue),
			Delay = delay,
			Title = title,
			Message = message,
			Ticker = message,
			Sound = true,
			Vibrate = true,
			Light = true,
			SmallIcon = NotificationIcon.Bell,
			SmallIconColor = new Color(0, 0.6f, 1),
			LargeIcon = "app_icon"
		};
		return SendCustom(notificationParams);
	}

	public int SendCustom(NotificationParams notificationParams)
	{
		var sound = notificationParams.Sound ? 1 : 0;
		var vibrate = notificationParams.Vibrate ? 1 : 0;
		var light = notificationParams.Light ? 1 : 0;
		// Holds whole milliseconds, fractions truncated: a 90 second delay is passed as 90000.
		var delaySeconds = (long)notificationParams.Delay.TotalMilliseconds;
		var utf8Title = notificationParams.Title;
		var utf8Text = notificationParams.Message;
		var utf8Ticker = notificationParams.Ticker;
		var smallIconName = GetSmallIconName(notificationParams.SmallIcon);
		var smallIconColor = ColotToInt(notificationParams.SmallIconColor);

		AndroidJavaClass cls = new AndroidJavaClass(FullClassName);
		// The argument order must match the static Java method's signature, because
		// AndroidJavaClass resolves the call by name and argument types.
		cls.CallStatic("SetNotification", notificationParams.Id,
			delaySeconds, utf8Title, utf8Text, utf8Ticker, sound, vibrate, light,
			notificationParams.LargeIcon, smallIconName, smallIconColor,
			MainActivityClassName);
		return notificationParams.Id;
	}

	public void LocalNotificationsCancelAll()
	{
		AndroidJavaClass cls = new AndroidJavaClass(FullClassName);
		cls.CallStatic("CancelAllScheduledNotifications");
	}

	/// <summary>
	/// Packs the colour into a 24-bit RGB integer, alpha dropped: Color(0, 0.6, 1) becomes
	/// Color32(0, 153, 255) and so 0*65536 + 153*256 + 255 = 39423.
	/// </summary>
	private static int ColotToInt(Color color)
	{
		var color32 = (Color32)color;
		return color32.r * 65536 + color32.g * 256 + color32.b;
	}

	private static string GetSmallIconName(NotificationIcon icon)
	{
		// The icon enum name is lowercased and prefixed, so NotificationIcon.Bell becomes
		// "anp_bell".
		var iconName = "anp_" + icon.ToString().ToLower();
		return iconName;
	}
#endregion

#region Core App

	public static BelmelorNative Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		// A second instance destroys its own GameObject before any plugin starts, so only the
		// first one ever initialises the native services.
		if (_instance != null)
		{
			Debug.LogError("Duplicate BelmelorNative initialized!!!");
			Destroy(gameObject);
			return;
		}

		_instance = this;

		InitAppInfo();
		InitPickerPlugin();
		InitAdsPlugin();
		InitImagePickersPlugin();
		InitLocalNotificationsPlugin();
	}

	#endregion

	#region AdMob Parts

	public ValueRewardedFunction OnRewardedCallback { get; set; }

	public AllowAdsFunction CanShowAds { get; set; }

	/// <summary>
	/// With no CanShowAds delegate set, ads are shown; otherwise the delegate's false result
	/// suppresses them.
	/// </summary>
	private bool SkipAds
	{
		get
		{
			if (CanShowAds == null)
			{
				return false;
			}
			return !CanShowAds.Invoke();
		}
	}

	void InitAdsPlugin()
	{
		string appID = MyAppInformation.m_androidAppID;

		MobileAds.Initialize(appID);
		RewardBasedVideoAd.Instance.OnAdRewarded += AdRewarded;

		if(LoadInterstialOnStartup)
		{
			AdsLoadInterstitial();
		}

		if(LoadRewardOnStartup)
		{
			AdsLoadReward();
		}
	}

	public void AdsLoadInterstitial()
	{
		string adUnitId = MyAppInformation.m_androidInterstitial;
		// Clean up interstitial before using it
		if (m_interstitial != null)
		{
			m_interstitial.Destroy();
		}
		m_interstitial = new InterstitialAd(adUnitId);
		// Load an interstitial ad
		m_interstitial.LoadAd(CreateAdRequest());
	}

	/// <summary>
	/// Only shows an interstitial that has already finished loading; it starts no load, so
	/// AdsLoadInterstitial must have been called first.
	/// </summary>
	void AdsShowInterstitial()
	{
		if (SkipAds)
		{
			return;
		}
		if (m_interstitial.IsLoaded())
		{
			Debug.Log("Interstitial is loaded!");
			m_interstitial.Show();
		}
		else
		{
			Debug.Log("Interstitial is not loaded!");
		}
	}

	public void AdsShowBanner()
	{
		if (SkipAds)
		{
			return;
		}
		// An existing banner is only shown again, so a banner hidden with AdsHideBanner comes back
		// without a new request.
		if (m_bannerView != null)
		{
			m_bannerView.Show();
			return;
		}
		string adUnitId = MyAppInformation.m_androidBanner;
		AdsDestroyBanner();
		m_bannerView = new BannerView(adUnitId, AdSize.SmartBanner, BannerLocation);
		AdRequest request = CreateAdRequest();
		// Load the banner with the request.
		m_bannerView.LoadAd(request);
	}

	public void AdsDestroyBanner()
	{
		if (m_bannerView != null)
		{
			m_bannerView.Destroy();
			m_bannerView = null;
		}
	}

	public void AdsHideBanner()
	{
		if (m_bannerView != null)
		{
			m_bannerView.Hide();
		}
	}

	public void AdsLoadReward()
	{
		string adUnitId = MyAppInformation.m_androidReward;
		RewardBasedVideoAd.Instance.LoadAd(CreateAdRequest(), adUnitId);
	}

	public bool RewardAvailable
	{
		get
		{
			return RewardBasedVideoAd.Instance.IsLoaded();
		}
	}

	/// <summary>
	/// A non-null callback replaces the stored one and stays in place for later rewards; passing
	/// null keeps the previous callback. With nothing loaded, a load starts and the call returns,
	/// so the caller has to try again later.
	/// </summary>
	public void ShowRewardAd(ValueRewardedFunction callback = null)
	{
		if (callback != null)
		{
			OnRewardedCallback = callback;
		}
		if (!RewardAvailable)
		{
			AdsLoadReward();
			Debug.LogError("NO REWARD LOADED");
			return;
		}
		RewardBasedVideoAd.Instance.Show();
	}

	/// <summary>
	/// Subscribed to the rewarded video's OnAdRewarded event in InitAdsPlugin.
	/// </summary>
	private void AdRewarded(object sender, Reward reward)
	{
		if (OnRewardedCallback != null)
		{
			OnRewardedCallback(reward);
		}
		//Here will be called the Action that you passed on with "ShowRewardAd"
	}

	private AdRequest CreateAdRequest()
	{
		return new AdRequest.Builder().Build();
	}

	#endregion

	#region App identification
	void InitAppInfo()
	{
		// The first entry whose name equals Application.productName wins; its products are handed
		// to the store before purchasing is initialised, which happens even when nothing matched.
		foreach(CoreAppInfo info in myApps)
		{
			if(Application.productName == info.m_appName)
			{
				MyAppInformation = info;
				//Initialize IAP information
				BelmelorStoreManager.Instance.Product = info.m_AppProducts.ToArray();
				break;
			}
		}
		BelmelorStoreManager.Instance.InitializePurchasing();
	}
	#endregion

	#region ImagePickers Methods

	/// <summary>
	/// Caches the current Unity activity and the picker's Java instance; the camera launch and
	/// cleanUp calls both rely on these.
	/// </summary>
	void InitImagePickersPlugin()
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		unityObject = jc.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaClass jc1 = new AndroidJavaClass("com.venninteractive.vennimagepicker.Koi");
		androidObject = jc1.GetStatic<AndroidJavaObject>("instance");
	}

	public void ImagePickerOpenCamera(ImageDataReceived callback = null)
	{
		if (callback != null) {
			ImagePickerDelegate = callback;
		}
		// When the permission is missing, PermissionIsGranted asks for it and returns false, so
		// the camera does not open on this call and must be requested again.
		if(Instance.PermissionIsGranted(Permissions.CameraPermission)) {
			androidObject.Call("launchCamera", unityObject);
		} 
		else {
			Debug.Log("Permission not granted!");
		}
	}

	public void ImagePickerOpenGallery(ImageDataReceived callback = null)
	{
		if (callback != null) {
			ImagePickerDelegate = callback;
		}
		
		//LetsShowGallery
		NativeGallery.GetImageFromGallery((path) => {
			// A null or empty path means nothing was picked, and the callback is then skipped.
			if (string.IsNullOrEmpty(path))
				return;
		
			HandleMediaPickCallback(path);
		}, string.Empty, "image/*", -1);
		
		AndroidJavaClass jc1 = new AndroidJavaClass("com.venninteractive.vennimagepicker.Koi");
		androidObject = jc1.GetStatic<AndroidJavaObject>("instance");
	}

	public void cleanUp() {
		androidObject.Call("cleanUp");
	}

	
	private void BelmelorNativeCameraCallBack(string param)
	{
		imagePickerHandlerAndroid(param);
	}

	/// <summary>
	/// Receives a file path, decodes it into a texture and hands it to ImagePickerDelegate, then
	/// calls the picker's cleanUp.
	/// </summary>
	private void BelmelorNativeGalleryCallBack(string param)
	{
		//Texture codes
		var bytes = File.ReadAllBytes(param);
		if (bytes != null)
		{
			// The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
			var t = new Texture2D(2,2);
			t.LoadImage(bytes);
			ImagePickerDelegate(t);
		}
		
		cleanUp();
	}

	void imagePickerHandlerAndroid(string path)
	{
		if (ImagePickerDelegate == null) {
			Debug.Log("You must assign imageDelegate first");
		}
		else {
		Debug.LogError("PICKER: Path is " + path + " ALSO path valid = " + File.Exists(path));
			// The path is mapped under persistentDataPath by removing "/my_images":
			// "/my_images/a.jpg" becomes persistentDataPath + "/a.jpg".
			var imagePath = Application.persistentDataPath + path.Replace("/my_images", string.Empty);
			var bytes = File.ReadAllBytes(imagePath);
			if (bytes != null)
			{
				var t = new Texture2D(2,2);
				t.LoadImage(bytes);
				// A width under 10 pixels is treated as no usable image, and the method returns
				// without deleting the file or calling cleanUp.
				if(t.width < 10) {
					return;	
				}
				ImagePickerDelegate(t);
				// The file is deleted only after the delegate has received the texture.
				File.Delete(imagePath);
			}
		cleanUp();
		}
	}

	private Texture2D imagePickedHandlerAndroid(string message, byte[] data)
	{

		// Reads width and height from the first element of a JSON array; LoadImage then resizes
		// the texture to the actual image, so the logged size is that of the decoded data.
		JSONArray resArray = (JSONArray)JSON.Parse(message);  
		JSONNode json = resArray[0];
		int width = json["width"].AsInt;
		int height = json["height"].AsInt;

		var t = new Texture2D(width, height, TextureFormat.BGRA32, false);
		t.LoadImage(data);

		Debug.LogError("Texture size is " + t.width + " by " + t.height);
		return t;
	}

	
	#endregion

#region NativeGallery stuff
	public void ImageSaveToGallery(Texture2D texture2D, string name = "", string album = "")
	{
		if(texture2D == null)
		{
			throw new ArgumentException("Parameter 'image' is null!");
		}
		// An empty name gets a new GUID; any extension is then replaced, so "photo.jpg" is saved
		// as "photo.png".
		if(name == string.Empty)
		{	
			name = System.Guid.NewGuid().ToString();
		}
		name = Path.GetFileNameWithoutExtension(name);
		name += ".png";

		// An empty album falls back to the app's product name.
		if(album == string.Empty) {
			album = Application.productName;
		}

		NativeGallery.SaveImageToGallery(texture2D, album, name, null);
	}

	/// <summary>
	/// Same decode as the gallery callback, but without deleting the file or calling cleanUp.
	/// </summary>
	private void HandleMediaPickCallback(string path)
	{
		if (string.IsNullOrEmpty(path))
			return;
		
		if (ImagePickerDelegate == null) {
			Debug.Log("You must assign imageDelegate first");
		}
		else {
			var bytes = File.ReadAllBytes(path);
			if (bytes != null)
			{
				var t = new Texture2D(2,2);
				t.LoadImage(bytes);
				ImagePickerDelegate(t);
			}
		}
	}
#endregion

	#region Mail methods

	public void MailSend(string to, string subject, string body, bool isHtml)
    {
        var m = new UT.MailMessage();
        m.AddTo(to);
        m.Subject = subject;
        m.Body = body;
        m.SetBodyHtml(isHtml);
		UT.Mail.Compose(m, "Send Support Email");
        // The message is disposed right after Compose returns.
        m.Dispose();
    }


    #endregion

#region Permissions methods
	public void OnAllow()
    {
        Debug.Log("Allowed!!!!");
    }

	/// <summary>
	/// Returns true and clears lastPermissionCalled when the permission is held; otherwise it
	/// records the permission, shows the system request and returns false, leaving
	/// OnApplicationFocus to react once the app is back in front.
	/// </summary>
	public bool PermissionIsGranted(Permissions permission)
	{
		string p = checkPermissionsName(permission);

		using (AndroidJavaClass cls = new AndroidJavaClass(PackageName))
		{
			if(cls.CallStatic<bool>("hasPermission",p)) {
				lastPermissionCalled = Permissions.None;
				return true;
			}
			//Request permission if needed...
			lastPermissionCalled = permission;
			Debug.Log("Permission not granted, ask for it!");
			cls.CallStatic("requestPermission",p);
		}
		return false;
	}

	public void RequestCameraPermission()
	{
		using (AndroidJavaClass cls = new AndroidJavaClass(PackageName))
		{
			var permission = checkPermissionsName(Permissions.CameraPermission);
			cls.CallStatic("requestPermission",permission);
		}

	}

	public void PermissionRequest(Permissions type)
	{
		using (AndroidJavaClass cls = new AndroidJavaClass(PackageName))
		{
			var permission = checkPermissionsName(type);
			cls.CallStatic("requestPermission",permission);
		}
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if(hasFocus)
		{
			if(lastPermissionCalled != Permissions.None) {
				if(!DoubleCalledPermissions.Contains(lastPermissionCalled))
				{
					DoubleCalledPermissions.Add(lastPermissionCalled);
					// Only the image-pick permission has a follow-up action: the gallery opens
					// once focus returns after the request.
					if(lastPermissionCalled == Permissions.ImagesPickPermission)
					{
						ImagePickerOpenGallery();
					}
				}
			}
		}
	}

	/// <summary>
	/// None maps to an empty string; pick and save both map to the storage read permission.
	/// </summary>
	string checkPermissionsName(Permissions permission)
	{
		var s = string.Empty;
		if(permission == Permissions.CameraPermission) {
			s = "android.permission.CAMERA";
		}
		if(permission == Permissions.ImagesPickPermission || permission == Permissions.ImagesSavePermission) {
			s = "android.permission.READ_EXTERNAL_STORAGE";
		}
		return s;
	}
#endregion

#region Picker methods
	/// <summary>
	/// Inits the picker plugin.
	/// </summary>
	private void InitPickerPlugin()
    {
        // The picker lives on its own GameObject, and PersistentObject is added next to it.
        var go = new GameObject("NativePicker");
		go.AddComponent<NativePicker>();
		go.AddComponent<PersistentObject>();
    }

	public void PickTime(
		DateTime startTime,
		Action<DateTime> onValueSelectedAction,
		Action onCancelled)
	{
		// The native side reports the choice as seconds since the epoch, which DateTimePicked
		// turns into a DateTime before calling the caller's action.
		NativePicker.Instance.ShowTimePicker(GetIPadPickerRect(), startTime,
			val => DateTimePicked(val, onValueSelectedAction), onCancelled);
	}
	
	public void PickDate(
		DateTime startDate,
		Action<DateTime> onValueSelectedAction,
		Action onCancelled)
	{
		NativePicker.Instance.ShowDatePicker(GetIPadPickerRect(), startDate,
			val => DateTimePicked(val, onValueSelectedAction), onCancelled);
	}
	
	public void PickDateAndTime(
		DateTime start,
		Action<DateTime> onValueSelectedAction,
		Action onCancelled)
	{
		NativePicker.Instance.ShowDateTimePicker(GetIPadPickerRect(), start,
			val => DateTimePicked(val, onValueSelectedAction), onCancelled);
	}

	public void PickCustomList(string[] objects, Action<long> onSelected, Action onCanceled)
	{
		// The selection reaches onSelected as a raw long with no conversion.
		NativePicker.Instance.ShowCustomPicker(GetIPadPickerRect(), objects, onSelected, onCanceled);
	}
	
	void DateTimePicked(
		long val,
		Action<DateTime> callback)
	{
		var dateTime = ConvertToDateTime(val);
		if (callback != null)
		{
			callback(dateTime);
		}
	}

	public void HidePicker()
	{
		NativePicker.Instance.HidePicker();
	}
	
	/// <summary>
	/// Counts whole seconds since the epoch, fractions truncated: one day after the epoch gives
	/// 86400.
	/// </summary>
	public static long ConvertToUnixTimestamp(DateTime dateTime)
	{
		return (long) (dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
	}
	
	DateTime DateTimeForTime(int hour, int minute, int second)
	{
		return new DateTime(1970, 1, 1, hour, minute, second);
	}

	#endregion

	/// <summary>
	/// Inverse of ConvertToUnixTimestamp: 90 gives 00:01:30 on the epoch day.
	/// </summary>
	public static DateTime ConvertToDateTime(long val)
	{
		var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		dateTime = dateTime.AddSeconds(val);
		return dateTime;
	}

	/// <summary>
	/// Returns an empty Rect; subclasses can override it to give the pickers an anchor area.
	/// </summary>
	protected virtual Rect GetIPadPickerRect()
	{
		return new Rect();
	}
	
	/// <summary>
	/// Converts a RectTransform into a screen rectangle with its origin at the top left. Example:
	/// size 200x100, pivot (0.5, 0.5), position (400, 300) and screen height 1000 give (400, 700),
	/// then the pivot offsets move it to x 300 and y 650.
	/// </summary>
	Rect GetScreenRect(GameObject gameObject)
	{
		RectTransform transform = gameObject.GetComponent<RectTransform>();
		var size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		Debug.Log("size: " + size);
		var rect1 = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
		Debug.Log("rect1: " + rect1);
		var pivot = transform.pivot;
		rect1.x -= pivot.x * size.x;
		rect1.y -= (1 - pivot.y) * size.y;
		Debug.Log("size2: " + rect1);
		return rect1;
	}
}
