/*
 * Keeps a stack of UIState screens and shows only the top one: pushing marks the previous top
 * Supressed and the new one unsuppressed, and popping reverses this. Start must run first, because
 * it sets the static ManagerInstance, copies the product name and version, pushes the default
 * state and prepares the loading screen. The popup helpers push a popup prefab through Push and
 * then fill in its message, title, buttons or callback. Each frame, Update handles the Escape key,
 * raises or clears the no-internet screen, and shows the loading screen while something is
 * loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Start replaces both values with Application.productName and Application.version, so these
    /// initial values hold only until then.
    /// </summary>
    public static string AppID = "default";
    public static string Version = "3.0.2";
    public UIState DefaultState;
    public UILoadingScreen LoadingScreen;
    public UIState NoInternetScreen;
    public bool RequireInternet = false;

    public Popup PopupPrefab;
    public StringPopup StringPopupPrefab;
    public NumericPopup NumericPopupPrefab;
    public RatingPopup RatingPopupPrefab;
    public ListSelectionPopup ListPopupPrefab;
    public NotesPopup NotesPopupPrefab;

    public bool InstantiateDefault = true;

    /// <summary>
    /// The top of the stack is CurrentState, and the bottom is normally DefaultInstance.
    /// </summary>
    protected Stack<UIState> m_stack = new Stack<UIState>();
    /// <summary>
    /// Kept so that the no-internet screen is popped only if it is still on top when the connection
    /// returns.
    /// </summary>
    private UIState m_noInternetInstance;

    public UIState DefaultInstance { get; set; }
    public bool NoNetworkAvailable { get; private set; }
    public static UIManager ManagerInstance { get; private set; }

    // Use this for initialization
    protected virtual void Start() 
    {
        AppID = Application.productName;
        Version = Application.version + "";
        ManagerInstance = this;

        if(DefaultState != null)
        {
            // When InstantiateDefault is false, the referenced DefaultState object itself is
            // pushed instead of a copy.
            DefaultInstance = Push(DefaultState, InstantiateDefault);
        }

        // The loading screen is instantiated only once, and it starts hidden; if
        // LoadingScreenInstance was assigned earlier, that object is reused and only gets its
        // Manager set.
        if(LoadingScreen != null && LoadingScreenInstance == null)
        {
            // Setup Loading Screen
            LoadingScreenInstance = Object.Instantiate(LoadingScreen);
            LoadingScreenInstance.gameObject.SetActive(false);
        }
        if(LoadingScreenInstance != null)
        {
            // Apply me to the loading screen
            LoadingScreenInstance.Manager = this;
        }
    }

    public bool IsOnStack(UIState state)
    {
        return m_stack.Contains(state);
    }

    /// <summary>
    /// Pops until one state is left and re-enables it. For example, a stack of three loses its top
    /// two. Popped states are only marked Supressed; they are not destroyed here.
    /// </summary>
    public virtual void PopToDefault()
    {
        // If there are no states, we can't do this!
        if (m_stack.Count == 1 || m_stack.Count == 0)
        {
            return;
        }

        // Supress anything on the stack
        while (m_stack.Count > 1)
        {
            UIState lState = m_stack.Pop();
            lState.Supressed = true;
        }
        m_stack.Peek().Supressed = false;
    }

    /// <summary>
    /// The bottom state is never removed: with exactly one state this returns it and changes
    /// nothing. Otherwise it returns the removed state.
    /// </summary>
    public virtual UIState Pop()
    {
        // If there are no states, we cant do this!
        if (m_stack.Count == 1)
        {
            return CurrentState;
        }

        UIState lState = m_stack.Pop();
        Debug.Log("UIManager: Pop " + lState.name);
        lState.Supressed = true;

        m_stack.Peek().Supressed = false;

        return lState;
    }

    public Popup PushPopup(string message, string title = "")
    {
        Popup lPopup = Push(PopupPrefab) as Popup;
        lPopup.Message = message;
        lPopup.Title = title;
        return lPopup;
    }

    public Popup ShowMessage(string message, string okText = "OK", string titleText = "")
    {
        Popup lPopup = Push(PopupPrefab) as Popup;
        lPopup.Message = message;
        lPopup.Title = titleText;
        lPopup.Setup(okText);
        return lPopup;
    }

    public void ShowYesNoDialog(string message, Popup.DialogSelection callback, string title = "")
    {
        Popup lPopup = Push(PopupPrefab) as Popup;
        lPopup.Message = message;
        lPopup.Title = title;
        // The button texts are passed in the order "No", then "Yes".
        lPopup.Setup("No", "Yes", callback);
    }

    public void ShowTwoChoiceDialog(string message, Popup.DialogSelection callback, string button1_, string button2_, string title = "")
    {
        Popup lPopup = Push(PopupPrefab) as Popup;
        lPopup.Message = message;
        lPopup.Title = title;
        lPopup.Setup(button1_, button2_, callback);
    }

    public void ShowThreeChoiceDialog(string message, Popup.DialogSelection callback, string button1_, string button2_, string button3_, string title = "")
    {
        Popup lPopup = Push(PopupPrefab) as Popup;
        lPopup.Message = message;
        lPopup.Title = title;
        lPopup.Setup(button1_, button2_, button3_, callback);
    }

    public NumericPopup PushNumericPopup()
    {
        return Push(NumericPopupPrefab) as NumericPopup;
    }

    public NumericPopup PushNumericPopup(string message, NumericPopup.NumericPopupClosed callback = null)
    {
        NumericPopup lPopup = Push(NumericPopupPrefab) as NumericPopup;
        lPopup.Message = message;
        lPopup.OnClosedCallback = callback;
        return lPopup;
    }

    public RatingPopup PushRatingsPopup()
    {
        return Push(RatingPopupPrefab) as RatingPopup;
    }

    public StringPopup PushStringPopup(string message)
    {
        StringPopup lPopup = Push(StringPopupPrefab) as StringPopup;
        lPopup.Message = message;
        return lPopup;
    }

    public ListSelectionPopup PushSelectionPopup(string message)
    {
        ListSelectionPopup lPopup = Push(ListPopupPrefab) as ListSelectionPopup;
        lPopup.Message = message;
        return lPopup;
    }

    /// <summary>
    /// Only this overload rejects a null prefab; the two-argument Push would fail on newState.name.
    /// </summary>
    public virtual UIState Push(UIState newState)
    {
        if(newState == null)
        {
            Debug.LogError("DEVELOPER ERROR: You are trying to push a NULL prefab. You must be missing a reference in the editor.");
            return null;
        }
        return Push(newState, true);
    }

    /// <summary>
    /// Manager is assigned before the push, and the old top is suppressed before the new instance
    /// goes on the stack, so only one state is ever left unsuppressed.
    /// </summary>
    public virtual UIState Push(UIState newState, bool instantiate)
    {
        Debug.Log("UIManager: Push " + newState.name);

        UIState lInstance = newState;
        if(instantiate)
        {
            lInstance = Instantiate(newState);
        }
        lInstance.Manager = this;
        
        if(m_stack.Count > 0)
        {
            m_stack.Peek().Supressed = true;
        }

        m_stack.Push(lInstance);
        lInstance.Supressed = false;

        return lInstance;
    }

    // Update is called once per frame
    protected virtual void Update() 
    {
        // Escape works as back: on the default screen, Android sends the activity to the
        // background through the UnityPlayer currentActivity, and other platforms quit. On any
        // other screen it pops one state.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(CurrentState == DefaultInstance)
            {
                if(Application.platform == RuntimePlatform.Android)
                {
                    AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject aObj = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    aObj.Call<bool>("moveTaskToBack", new object[] { true });
                }
                else
                {
                    Application.Quit();
                }
            }
            else
            {
                Pop();
            }
        }

        if(RequireInternet && NoInternetScreen != null)
        {
            // The error is logged every frame while offline, but the NoNetworkAvailable flag means
            // the screen is pushed only once per outage.
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                // NO NETWORK CONNECTION! 
                Debug.LogError("NO NETWORK");
                if(!NoNetworkAvailable)
                {
                    m_noInternetInstance = Push(NoInternetScreen);
                    NoNetworkAvailable = true;
                }
            }
            else if(NoNetworkAvailable && Application.internetReachability != NetworkReachability.NotReachable)
            {
                // END NO NETWORK
                if(CurrentState == m_noInternetInstance)
                {
                    Pop();
                }
                m_noInternetInstance = null;
                NoNetworkAvailable = false;
            }
        }

        if(LoadingScreenInstance != null)
        {
            // The loading screen shows when the current state or the manager reports loading. It
            // is hidden when the stack is empty.
            bool loading = CurrentState != null && (CurrentState.IsLoading || IsLoading);
            LoadingScreenInstance.gameObject.SetActive(loading);
        }
    }

    public UILoadingScreen LoadingScreenInstance { get; set; }
    public bool IsLoading { get; set; }

    public UIState CurrentState
    {
        get
        {
            if(m_stack.Count == 0)
            {
                return null;
            }
            return m_stack.Peek();
        }
    }

    public static void Reboot()
    {
        Debug.LogError("REBOOT");
        // LocalUser.Instance's GameObject is destroyed before the scene at build index 0 is
        // reloaded.
        if (LocalUser.Instance != null)
        {
            Destroy(LocalUser.Instance.gameObject);
        }

        SceneManager.LoadScene(0);
    }
}
