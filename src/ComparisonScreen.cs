/*
 * Shows the latest fast log's before and after selfies side by side and lets the user caption,
 * rotate, replace or remove each one, then save the composed window as a single image. Start
 * caches the manager and the log, and LoadIn requests both cloud files; LeftDone and RightDone put
 * each picture on screen when its file arrives. Picking runs through a three-choice dialog,
 * LeftResult or RightResult, a permission stage, a native picker, and then LeftPicked or
 * RightPicked, which store an encrypted JPEG back into the log. Saving runs SaveImage,
 * DoSaveImage_Android and GetRender, then a promotional-use prompt that can upload the capture.
 * Every change to the log sets its Dirty flag, and the camera and rotate buttons are kept in step
 * with whether each RawImage currently has a texture.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ComparisonScreen : UIState
{
    /// <summary>
    /// The screen area GetRender copies pixels from. Whatever is visible inside it at capture time,
    /// including captions and buttons, ends up in the saved image.
    /// </summary>
    public RectTransform RenderWindow;
    public RawImage LeftImage;
    public RawImage RightImage;
    public Text UserText;
    public Text LeftText;
    public Text RightText;
    public Button LeftPicButton;
    public Button RightPicButton;
    public Button LeftRotateButton;
    public Button RightRotateButton;
    public Image FlashPanel;
    public Image PermPanel;
    public SaveIconBehavior SaveIcon;
    public RectTransform SaveImageButton;
    public Text UserTipText;

    /// <summary>
    /// Holds the most recent capture from GetRender. NameResult later uploads it if the user agrees
    /// to promotional use.
    /// </summary>
    private Texture2D m_generatedImage;
    private SplashManager m_Manager;

    /// <summary>
    /// Taken from FastLogManager in Start and possibly null. Each write to it in this class runs
    /// either behind a null check or from a path that only exists when it was non-null.
    /// </summary>
    private FastLog m_activeFastLog;


    // methods for Android image functionality
    private bool AndroidFocus = true;

    // Use this for initialization
    void Start()
    {
        // Both singletons are read before LoadIn starts, because the coroutine reads
        // m_activeFastLog on its first resumption.
        m_Manager = SplashManager.Instance;
        m_activeFastLog = FastLogManager.Instance.LatestLog;
        StartCoroutine(LoadIn());
    }

    /// <summary>
    /// Unity calls this when the app gains or loses focus. The Android coroutines poll the stored
    /// flag to tell when the user has come back from a native permission prompt or picker.
    /// </summary>
    private void OnApplicationFocus(bool focus_)
    {
        AndroidFocus = focus_;
    }



    /// <summary>
    /// Waits one frame, then subscribes to each existing selfie and requests it as a byte array.
    /// The textures themselves are applied later by LeftDone and RightDone, not inside this
    /// coroutine.
    /// </summary>
    IEnumerator LoadIn()
    {
        yield return null;

        if (m_activeFastLog != null)
        {
            if (m_activeFastLog.HasBeforeSelfie == true)
            {
                yield return null;
                m_activeFastLog.BeforeSelfie.OnFileReady += LeftDone;
                m_activeFastLog.BeforeSelfie.FileType = CloudFileReference.SupportedType.ByteArray;

                m_activeFastLog.BeforeSelfie.Request();

                // When the stored date equals the literal "00/00", the caption keeps its scene
                // value and no weight is appended.
                if (m_activeFastLog.BeforeDate != "00/00")
                {
                    this.LeftText.text = "Before, " + m_activeFastLog.BeforeDate;

                    // StartWeight is converted to float through its string form. Any value of -1
                    // or below leaves the weight off, so "Before, 03/14" only gains ": <weight>"
                    // when a real weight is stored.
                    float startweight = float.Parse(m_activeFastLog.StartWeight.ToString());

                    if (startweight > -1)
                    {
                        this.LeftText.text += ": " + GoalWindow.LbsToLocalString(startweight);
                    }
                }
            }

            if (m_activeFastLog.HasAfterSelfie == true)
            {
                yield return null;
                m_activeFastLog.AfterSelfie.OnFileReady += RightDone;

                m_activeFastLog.AfterSelfie.FileType = CloudFileReference.SupportedType.ByteArray;
                m_activeFastLog.AfterSelfie.Request();

                if (m_activeFastLog.AfterDate != "00/00")
                {
                    this.RightText.text = "After, " + m_activeFastLog.AfterDate;

                    float endWeight = float.Parse(m_activeFastLog.EndWeight.ToString());

                    if (endWeight > -1)
                    {
                        this.RightText.text += ": " + GoalWindow.LbsToLocalString(endWeight);
                    }
                }
            }
        }
        // Usually runs before the downloads finish, so both textures are still null and the camera
        // buttons show. LeftDone and RightDone repeat this sync once each picture lands.
        yield return null;
        LeftPicButton.gameObject.SetActive(LeftImage.texture == null ? true : false);
        RightPicButton.gameObject.SetActive(RightImage.texture == null ? true : false);
        LeftRotateButton.gameObject.SetActive(LeftImage.texture != null ? true : false);
        RightRotateButton.gameObject.SetActive(RightImage.texture != null ? true : false);
    }

    /// <summary>
    /// Completion handler for the before selfie. The picture is read from the log's
    /// BeforeSelfieImage rather than from the sender. The handler unsubscribes itself so a later
    /// Request on the same reference does not run it twice.
    /// </summary>
    void LeftDone(object sender, EventArgs e)
    {
        CloudFileReference file = sender as CloudFileReference;

        if (file != null)
        {
            file.OnFileReady -= LeftDone;

            Texture2D image = m_activeFastLog.BeforeSelfieImage;

            this.LeftImage.texture = image;

            // Keeps the on-screen frame at the picture's proportions, for example 750 wide by 1000
            // high gives 0.75.
            this.LeftImage.GetComponent<AspectRatioFitter>().aspectRatio =
                ((float)image.width) / image.height;

            LeftPicButton.gameObject.SetActive(LeftImage.texture == null ? true : false);
            RightPicButton.gameObject.SetActive(RightImage.texture == null ? true : false);

            // Rotate the image back to how the user saved it!
            this.LeftImage.transform.eulerAngles = new Vector3(this.LeftImage.transform.eulerAngles.x,
            this.LeftImage.transform.eulerAngles.y, (float)m_activeFastLog.BeforeSelfieRotation);

            LeftRotateButton.gameObject.SetActive(LeftImage.texture != null ? true : false);
            RightRotateButton.gameObject.SetActive(RightImage.texture != null ? true : false);
        }
        else
        {
            // A sender that is not a CloudFileReference is treated as a failed load, and the user
            // gets an error message.
            Debug.LogError("File failed!");
            UIManager.ManagerInstance.ShowMessage("There was a problem loading your before picture. Please try again or contact support if the problem persists.", "OK", string.Empty);
        }
    }

    /// <summary>
    /// Mirror of LeftDone for the after selfie, using AfterSelfieImage and AfterSelfieRotation.
    /// </summary>
    void RightDone(object sender, EventArgs e)
    {
        CloudFileReference file = sender as CloudFileReference;

        if (file != null)
        {
            file.OnFileReady -= RightDone;

            Texture2D image = m_activeFastLog.AfterSelfieImage;

            this.RightImage.texture = image;

            this.RightImage.GetComponent<AspectRatioFitter>().aspectRatio =
                ((float)image.width) / image.height;

            LeftPicButton.gameObject.SetActive(LeftImage.texture == null ? true : false);
            RightPicButton.gameObject.SetActive(RightImage.texture == null ? true : false);

            // Rotate the image back to how the user saved it!
            this.RightImage.transform.eulerAngles = new Vector3(this.RightImage.transform.eulerAngles.x,
            this.RightImage.transform.eulerAngles.y, (float)m_activeFastLog.AfterSelfieRotation);

            LeftRotateButton.gameObject.SetActive(LeftImage.texture != null ? true : false);
            RightRotateButton.gameObject.SetActive(RightImage.texture != null ? true : false);
        }
        else
        {
            Debug.LogError("File failed!");
            UIManager.ManagerInstance.ShowMessage("There was a problem loading your after picture. Please try again or contact support if the problem persists.", "OK", string.Empty);
        }
    }

    /// <summary>
    /// Opens a text popup prefilled with the current banner text; UpdateUserText writes the result
    /// back when the popup closes. These captions exist only on screen and are never written to the
    /// log.
    /// </summary>
    public void ChangeUserText()
    {
        StringPopup Popper = m_Manager.PushStringPopup("What should your picture say?");
        Popper.StartingString = this.UserText.text;
        Popper.OnClosedCallback = UpdateUserText;

    }

    void UpdateUserText(string value)
    {
        this.UserText.text = value;
    }

    public void ChangeLeftText()
    {
        StringPopup Popper = m_Manager.PushStringPopup("Before Picture Caption");
        Popper.StartingString = this.LeftText.text;
        Popper.OnClosedCallback = UpdateLeftText;

    }

    void UpdateLeftText(string val)
    {
        this.LeftText.text = val;
    }

    public void ChangeRightText()
    {
        StringPopup Popper = m_Manager.PushStringPopup("After Picture Caption");
        Popper.StartingString = this.RightText.text;
        Popper.OnClosedCallback = UpdateRightText;

    }

    void UpdateRightText(string val)
    {
        this.RightText.text = val;
    }

    /// <summary>
    /// Asks for confirmation only when the chosen side has a picture; with no texture on that side
    /// the call does nothing.
    /// </summary>
    public void RemoveImageActivate(bool before_)
    {
        if (before_ == true && LeftImage.texture != null)
        {
            m_Manager.ShowYesNoDialog("Would you like to remove this photo?",
                RemoveResultBefore, "Before Photo");
        }
        else if (before_ == false && RightImage.texture != null)
        {
            m_Manager.ShowYesNoDialog("Would you like to remove this photo?",
                RemoveResultAfter, "After Photo");
        }
    }

    /// <summary>
    /// Only response 2 clears the before photo; any other answer leaves everything as it was.
    /// </summary>
    void RemoveResultBefore(int response_)
    {
        if (response_ == 2)
        {
            // Activate Take Picture Button.
            LeftImage.texture = null;

            LeftPicButton.gameObject.SetActive(true);
            LeftRotateButton.gameObject.SetActive(false);

            // The log is changed only if it still has a before selfie. Its reference is replaced
            // with an empty CloudFileReference and its rotation reset to 0, and Dirty is set so
            // the change gets saved.
            if (m_activeFastLog != null && m_activeFastLog.HasBeforeSelfie == true)
            {
                // Set our textures empty;
                m_activeFastLog.BeforeSelfie = new CloudFileReference();

                //back to default rotation
                m_activeFastLog.BeforeSelfieRotation = 0;
                m_activeFastLog.Dirty = true;
            }

            // Resetting the caption to "Before" keeps the word that ChangeToDefaultText looks for,
            // so the next picked photo gets a fresh date stamp.
            this.LeftText.text = "Before";
        }
    }

    /// <summary>
    /// Mirror of RemoveResultBefore for the after photo; only response 2 acts.
    /// </summary>
    void RemoveResultAfter(int response_)
    {
        if (response_ == 2)
        {
            // Activate Take Picture Button.
            RightImage.texture = null;

            RightPicButton.gameObject.SetActive(true);
            RightRotateButton.gameObject.SetActive(false);

            if (m_activeFastLog != null && m_activeFastLog.HasAfterSelfie == true)
            {
                // Set our textures empty;
                m_activeFastLog.AfterSelfie = new CloudFileReference();

                // back to default rotation
                m_activeFastLog.AfterSelfieRotation = 0;
                m_activeFastLog.Dirty = true;
            }
            this.RightText.text = "After";
        }
    }


    /// <summary>
    /// Goes ahead if gallery permission has never been asked for, since the first save triggers the
    /// request, or if permission is already granted. Otherwise it flashes the permission panel and
    /// shows a tip instead.
    /// </summary>
    public void SaveImage()
    {
        if (LocalUser.Instance.HasAskedImageUse == false || 
            ReturnImageSavePerm())
        {
            UserTipText.text = "Tap text to change it.";
            // Both sides must have a picture, otherwise the composed image would be half empty.
            if (LeftImage.texture == null || RightImage.texture == null)
            {
                this.m_Manager.ShowMessage("You need to set both images before you can save." +
                    "\n\nTap the camera icon to take a pic!", "OK", string.Empty);

                return;
            }
            // The rotate buttons and save button are hidden while the save runs.
            // DoSaveImage_Android shows them again after the flash and the fair-use prompt.
            LeftRotateButton.gameObject.SetActive(false);
            RightRotateButton.gameObject.SetActive(false);
            StartCoroutine(DoSaveImage_Android());
            this.SaveIcon.ActivateRotation();
            this.SaveImageButton.gameObject.SetActive(false);
        }
        else
        {
            StartCoroutine(ImageFlash(PermPanel, 0.5f));
            UserTipText.text = "Sorry, you need to enable Gallery Permissions in your Settings to use this feature.";
        }
    }

    /// <summary>
    /// iOS-flavoured save. It waits for the end of the frame so ReadPixels sees the finished
    /// render, saves the capture to the gallery, and then either finishes at once or, on a first
    /// save, passes control to SaveAndLoseFocusIOS.
    /// </summary>
    IEnumerator DoSaveImage_IOS()
    {
        yield return null;

        bool success = false;

        // GetRender as shown always returns a new texture, so the body of this loop finishes on
        // its first pass.
        do
        {
            yield return new WaitForEndOfFrame();

            Texture2D pic = GetRender();

            if (pic != null)
            {
                BelmelorNative.Instance.ImageSaveToGallery(pic, string.Empty, string.Empty);

                if (LocalUser.Instance.HasAskedImageUse == true)
                {
                    StartCoroutine(ImageFlash(FlashPanel, 1.0f));

                    yield return new WaitForSeconds(2.75f);

                    PromptForFairUse();

                    this.SaveIcon.EndRotation();

                    LeftRotateButton.gameObject.SetActive(true);
                    RightRotateButton.gameObject.SetActive(true);
                    this.SaveImageButton.gameObject.SetActive(true);
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                    StartCoroutine(SaveAndLoseFocusIOS());
                }

                success = true;
            }
        }
        while (success == false);
    }

    /// <summary>
    /// Waits until the app has focus again, which covers the time a system prompt is in front. Only
    /// then does it record that image use was asked for and run the same finish as a repeat save.
    /// </summary>
    IEnumerator SaveAndLoseFocusIOS()
    {
        yield return new WaitForEndOfFrame();

        while (Application.isFocused == false)
        {
            yield return null;
        }

        LocalUser.Instance.HasAskedImageUse = true;

        StartCoroutine(ImageFlash(FlashPanel, 1.0f));

        yield return new WaitForSeconds(2.75f);

        PromptForFairUse();

        this.SaveIcon.EndRotation();

        LeftRotateButton.gameObject.SetActive(true);
        RightRotateButton.gameObject.SetActive(true);
        this.SaveImageButton.gameObject.SetActive(true);
    }


    /// <summary>
    /// First-time path for picking. It opens the native camera or gallery for the chosen side and
    /// at once marks that permission as asked. The next tap then goes through the permission check
    /// in LeftResult or RightResult instead of coming here again.
    /// </summary>
    IEnumerator GetImageAndLoseFocus(bool usingCamera_, bool leftImage_)
    {
        yield return new WaitForEndOfFrame();

        if (usingCamera_ == true)
        {
            if (leftImage_ == true)
            {
                BelmelorNative.Instance.ImagePickerOpenCamera(LeftPicked);
            }
            else
            {
                BelmelorNative.Instance.ImagePickerOpenCamera(RightPicked);
            }
            LocalUser.Instance.HasAskedCameraUse = true;
        }
        else
        {
            if (leftImage_ == true)
            {
                BelmelorNative.Instance.ImagePickerOpenGallery(LeftPicked);
            }
            else
            {
                BelmelorNative.Instance.ImagePickerOpenGallery(RightPicked);
            }
            LocalUser.Instance.HasAskedImageUse = true;
        }
    }

    /// <summary>
    /// Saves the capture to the gallery, then waits for the app to be focused and for image use to
    /// be marked as asked before showing the flash.
    /// </summary>
    IEnumerator DoSaveImage_Android()
    {
        yield return null;

        bool success = false;

        do
        {
            yield return new WaitForEndOfFrame();

            Texture2D pic = GetRender();

            if (pic != null)
            {
                BelmelorNative.Instance.ImageSaveToGallery(pic, string.Empty, string.Empty);

                // On a first save the gallery call can take focus away for a permission prompt.
                // The loop spins until focus returns and then sets HasAskedImageUse. If that flag
                // is already set and the app is focused, the loop is skipped.
                while (AndroidFocus == false ||
                    LocalUser.Instance.HasAskedImageUse == false)
                {
                    yield return new WaitForEndOfFrame();
                    if (AndroidFocus == true)
                    {
                        LocalUser.Instance.HasAskedImageUse = true;
                    }
                }

                StartCoroutine(ImageFlash(FlashPanel, 1.0f));

                // Gives the 1.0-alpha flash time to fade before the fair-use dialog appears.
                yield return new WaitForSeconds(2.75f);

                PromptForFairUse();

                this.SaveIcon.EndRotation();

                this.SaveImageButton.gameObject.SetActive(true);
                LeftRotateButton.gameObject.SetActive(true);
                RightRotateButton.gameObject.SetActive(true);

                success = true;
            }
        }
        while (success == false);
    }

    /// <summary>
    /// Copies the render window's on-screen pixels into a new RGB24 texture of the same size, with
    /// fractional sizes truncated. Callers yield WaitForEndOfFrame first, so the frame is fully
    /// drawn when the pixels are read.
    /// </summary>
    private Texture2D GetRender()
    {
        Rect window_rect = BelmelorHelper.GetScreenRectFromRectTransform(RenderWindow);

        // shift the rectangle up by a quarter of its height
        Vector2 newRectPos = window_rect.position;
        // For example, a rect at y = 200 with height 800 is read from y = 400.
        newRectPos = new Vector2(newRectPos.x, newRectPos.y + window_rect.height / 4);
        window_rect.position = newRectPos;

        Texture2D screenShot = new Texture2D((int)window_rect.width, (int)window_rect.height,
            TextureFormat.RGB24, false /*no mipmapping*/);
        screenShot.ReadPixels(window_rect, 0, 0);
        screenShot.Apply();

        // Stored so that NameResult can upload this exact capture if the user agrees.
        m_generatedImage = screenShot;

        return screenShot;
    }

    void PromptForFairUse()
    {
        this.m_Manager.ShowYesNoDialog("Image Created!\r\n\r\nIs it okay if we use this photo for promotional purposes?",
            FairUseResult, string.Empty);
    }


    /// <summary>
    /// Only response 2 opens the name popup; any other answer ends the flow without uploading.
    /// </summary>
    void FairUseResult(int val)
    {
        if (val == 2)
        {
            StringPopup NameBox = m_Manager.PushStringPopup("Awesome! Feel free to add your name and/or Twitter handle below.");
            NameBox.OnClosedCallback = NameResult;
        }
    }

    /// <summary>
    /// Trims the name and uploads the stored capture with it as display name. An email is attached
    /// only when the fitness user has an account. The Unity object test skips the upload if no
    /// capture exists or it has been destroyed.
    /// </summary>
    void NameResult(string val)
    {
        val = val.Trim();

        if (m_generatedImage)
        {
            FairUseImage fairUSe = new FairUseImage();
            fairUSe.Image = new CloudFileReference("fairuse", m_generatedImage);
            fairUSe.DisplayName = val;

            if (FitnessUser.Instance.HasAccount)
            {
                fairUSe.Email = FitnessUser.Instance.Username;
            }

            fairUSe.Register(ThankUser);
        }
    }

    /// <summary>
    /// Called when the fair-use registration completes; it shows the thank-you message.
    /// </summary>
    void ThankUser(SyncObject appObj, bool failed)
    {
        this.m_Manager.ShowMessage("Image has been sent to our admins. Thank you for sharing!", "OK", string.Empty);
    }

    /// <summary>
    /// LeftResult handles the choice; the code treats response 3 as camera and 2 as gallery, and
    /// ignores any other value.
    /// </summary>
    public void PickLeftImage()
    {
        // Display Cancel/Use Gallery/Use Camera
        this.m_Manager.ShowThreeChoiceDialog("How would you like to acquire your photo?",
        LeftResult, "Cancel", "Use Gallery", "Use Camera", "Before Photo");
    }

    /// <summary>
    /// Picks one of three routes for each source. If permission was never asked for,
    /// GetImageAndLoseFocus opens the picker and sets the flag. If it was asked but is not granted,
    /// HoldPickImage_Android waits for focus to return and checks again. If it is granted, the
    /// picker opens directly. Every route refreshes the caption through ChangeToDefaultText before
    /// any photo arrives.
    /// </summary>
    void LeftResult(int response_)
    {
        Debug.LogError("Response: " + response_);

        if (response_ == 3)
        {
            if (LocalUser.Instance.HasAskedCameraUse == false)
            {
                StartCoroutine(GetImageAndLoseFocus(true, true));

                ChangeToDefaultText(true);

                return;
            }
            if (!ReturnCameraPerm())
            {   // does not have permission yet.
                StartCoroutine(HoldPickImage_Android(true, true));

                ChangeToDefaultText(true);

                return;
            }
            else
            {
                BelmelorNative.Instance.ImagePickerOpenCamera(LeftPicked);
                UserTipText.text = "Tap text to change it.";
                ChangeToDefaultText(true);
            }
        }
        else if (response_ == 2)
        {
            if (LocalUser.Instance.HasAskedImageUse == false)
            {
                StartCoroutine(GetImageAndLoseFocus(false, true));

                ChangeToDefaultText(true);

                return;
            }
            // The gallery route is gated on ImagesSavePermission, the same permission SaveImage
            // checks.
            if (!ReturnImageSavePerm())
            {   // does not have permission yet.
                StartCoroutine(HoldPickImage_Android(true, false));

                ChangeToDefaultText(true);

                return;
            }
            else
            {
                BelmelorNative.Instance.ImagePickerOpenGallery(LeftPicked);
                ChangeToDefaultText(true);
                UserTipText.text = "Tap text to change it.";
            }
        }
    }

    /// <summary>
    /// Receives the picker's result for the before side. A null result means nothing was picked, so
    /// it returns before the buttons are synced.
    /// </summary>
    void LeftPicked(Texture2D result)
    {
        if (result == null)
        {
            return;
        }
        else
        {
            Texture2D ourTex = result;

            // Scales to 750 pixels wide while keeping proportions, for example 1000x1500 gives a
            // ratio of 1.5 and a target of 750x1125.
            float heightRatio = (float)ourTex.height / ourTex.width;

            TextureScale.Bilinear(ourTex, 750, ((int)(750 * heightRatio)));

            this.LeftImage.texture = ourTex;
            // ourTex and result are the same object, so this ratio is read after the Bilinear
            // call.
            this.LeftImage.GetComponent<AspectRatioFitter>().aspectRatio =
                ((float)result.width) / result.height;

            // Without a log the picture is shown but not kept.
            if (m_activeFastLog != null)
                SaveSelfiesToLog(true, result);
        }

        LeftRotateButton.gameObject.SetActive(LeftImage.texture != null ? true : false);
        RightRotateButton.gameObject.SetActive(RightImage.texture != null ? true : false);

        LeftPicButton.gameObject.SetActive(LeftImage.texture == null ? true : false);
        RightPicButton.gameObject.SetActive(RightImage.texture == null ? true : false);
    }

    public void PickRightImage()
    {
        // Display Cancel/Use Gallery/Use Camera
        this.m_Manager.ShowThreeChoiceDialog("How would you like to acquire your photo?",
        RightResult, "Cancel", "Use Gallery", "Use Camera", "After Photo");
    }

    /// <summary>
    /// Gives the system two frames to take focus for a permission prompt, then waits until the app
    /// is focused again. After that it checks the permission for the chosen source once more.
    /// </summary>
    IEnumerator HoldPickImage_Android(bool left_, bool cam_)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        while (AndroidFocus == false)
        {
            yield return new WaitForEndOfFrame();
        }
        // If permission is now granted, the picker opens for the chosen side and source. If not,
        // the permission panel flashes and a tip names the permission the user must enable.
        if ((cam_ == true && ReturnCameraPerm()) || (cam_ == false && ReturnImageSavePerm()))
        { // has right permission now.
            UserTipText.text = "Tap text to change it.";
            if (left_ == true)
            {
                if (cam_ == true)
                {
                    BelmelorNative.Instance.ImagePickerOpenCamera(LeftPicked);
                }
                else
                {
                    BelmelorNative.Instance.ImagePickerOpenGallery(LeftPicked);
                }
            }
            else
            {
                if (cam_ == true)
                {
                    BelmelorNative.Instance.ImagePickerOpenCamera(RightPicked);
                }
                else
                {
                    BelmelorNative.Instance.ImagePickerOpenGallery(RightPicked);
                }
            }
        }
        else if (AndroidFocus == true)
        {
            StartCoroutine(ImageFlash(PermPanel, 0.5f));
            if (cam_ == true)
            {
                UserTipText.text = "Sorry, you need to enable Camera Permissions in your Settings to use this feature.";
            }
            else
            {
                UserTipText.text = "Sorry, you need to enable Gallery Permissions in your Settings to use this feature.";
            }
        }
    }

    /// <summary>
    /// Mirror of LeftResult for the after side, passing false as the side argument and RightPicked
    /// as the callback.
    /// </summary>
    void RightResult(int response_)
    {
        if (response_ == 3)
        {
            if (LocalUser.Instance.HasAskedCameraUse == false)
            {
                StartCoroutine(GetImageAndLoseFocus(true, false));

                ChangeToDefaultText(false);

                return;
            }
            if (!ReturnCameraPerm())
            {   // does not have permission yet.
                StartCoroutine(HoldPickImage_Android(false, true));

                ChangeToDefaultText(false);

                return;
            }
            else
            {
                BelmelorNative.Instance.ImagePickerOpenCamera(RightPicked);
                UserTipText.text = "Tap text to change it.";
                ChangeToDefaultText(false);
            }
        }
        else if (response_ == 2)
        {
            if (LocalUser.Instance.HasAskedImageUse == false)
            {
                StartCoroutine(GetImageAndLoseFocus(false, false));

                ChangeToDefaultText(false);

                return;
            }
            if (!ReturnImageSavePerm())
            {   // does not have permission yet.
                StartCoroutine(HoldPickImage_Android(false, false));

                ChangeToDefaultText(false);

                return;
            }
            else
            {
                BelmelorNative.Instance.ImagePickerOpenGallery(RightPicked);
                UserTipText.text = "Tap text to change it.";
                ChangeToDefaultText(false);
            }
        }
    }

    /// <summary>
    /// Mirror of LeftPicked for the after side, using the same 750-pixel width and storing the
    /// result as the after selfie.
    /// </summary>
    void RightPicked(Texture2D result)
    {
        if (result == null)
        {
            return;
        }

        else
        {
            Texture2D ourTex = result;

            float heightRatio = (float)ourTex.height / ourTex.width;

            TextureScale.Bilinear(ourTex, 750, ((int)(750 * heightRatio)));

            this.RightImage.texture = ourTex;
            this.RightImage.GetComponent<AspectRatioFitter>().aspectRatio =
                ((float)result.width) / result.height;

            if (m_activeFastLog != null)
                SaveSelfiesToLog(false, result);

        }

        LeftRotateButton.gameObject.SetActive(LeftImage.texture != null ? true : false);
        RightRotateButton.gameObject.SetActive(RightImage.texture != null ? true : false);

        LeftPicButton.gameObject.SetActive(LeftImage.texture == null ? true : false);
        RightPicButton.gameObject.SetActive(RightImage.texture == null ? true : false);
    }

    /// <summary>
    /// Fades the panel's alpha halfway toward newAlpha each frame, holds it for half a second, then
    /// moves it 10% back toward the starting colour each frame until alpha is at or below 0.05. It
    /// ends by restoring the exact starting colour and disabling the panel. If the panel already
    /// starts at or above newAlpha, the fade-in is skipped.
    /// </summary>
    IEnumerator ImageFlash(Image panelToFlash_, float newAlpha)
    {
        panelToFlash_.enabled = true;
        Color clearColor = panelToFlash_.color;
        Color filledColor = new Color(clearColor.r, clearColor.g, clearColor.b, newAlpha);

        while (panelToFlash_.color.a < newAlpha)
        {
            yield return new WaitForEndOfFrame();
            panelToFlash_.color = Color.Lerp(panelToFlash_.color, filledColor, 0.5f);
        }

        yield return new WaitForSeconds(0.5f);

        while (panelToFlash_.color.a > 0.05f)
        {
            yield return new WaitForEndOfFrame();
            panelToFlash_.color = Color.Lerp(panelToFlash_.color, clearColor, 0.1f);
        }
        panelToFlash_.color = clearColor;
        panelToFlash_.enabled = false;
    }

    /// <summary>
    /// Encodes the picture as a JPEG at quality 95 and encrypts it with the log's SelfieKey. It
    /// then replaces the matching cloud reference with a byte-array file named before.jpg or
    /// after.jpg and sets Dirty. The caller has already checked the log for null.
    /// </summary>
    private void SaveSelfiesToLog(bool beforeSelfie_, Texture2D newImage_)
    {
        // turns the texture into a jpg(bytearray)
        byte[] imgData = newImage_.EncodeToJPG(95);

        // then takes that array and turns it into an encrypted byte array!
        byte[] crypImgData = Belmelor.Crypto.encrypt(imgData, m_activeFastLog.SelfieKey);

        // and save from there to the cloud files :D
        if (beforeSelfie_ == true)
        {
            m_activeFastLog.BeforeSelfie = new CloudFileReference("before.jpg", crypImgData);
            m_activeFastLog.BeforeSelfie.FileType = CloudFileReference.SupportedType.ByteArray;
        }
        else
        {
            m_activeFastLog.AfterSelfie = new CloudFileReference("after.jpg", crypImgData);
            m_activeFastLog.AfterSelfie.FileType = CloudFileReference.SupportedType.ByteArray;
        }
        m_activeFastLog.Dirty = true;
    }

    /// <summary>
    /// These do not return an internet availibility value! :)
    /// </summary>
    private bool ReturnImageSavePerm()
    {
        if (BelmelorNative.Instance.PermissionIsGranted(BelmelorNative.Permissions.ImagesSavePermission))
            return true;
        else

            return false;
    }

    /// <summary>
    /// Same pattern as ReturnImageSavePerm, for the camera permission.
    /// </summary>
    private bool ReturnCameraPerm()
    {
        if (BelmelorNative.Instance.PermissionIsGranted(BelmelorNative.Permissions.CameraPermission))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Replaces the caption with a date stamp from the current local time, plus the stored weight
    /// when it is above -1. This happens only while the caption still contains "Before" or "After",
    /// so a custom caption without that word is kept.
    /// </summary>
    private void ChangeToDefaultText(bool left_)
    {
        string dateStamp = DisplayDateTime.DateToCalendarFormat(DateTime.UtcNow.ToLocalTime(), false, false);

        if (left_ == true)
        {
            if (this.LeftText.text.Contains("Before"))
            {
                string defaultText = "Before, " + dateStamp;

                if (m_activeFastLog != null)
                {
                    float startWeight = float.Parse(m_activeFastLog.StartWeight.ToString());

                    if (startWeight > -1)
                    {
                        defaultText += ": " + GoalWindow.LbsToLocalString(startWeight);
                    }
                }
                UpdateLeftText(defaultText);

                // The before date is written to the log only while the fast is active, whereas the
                // after date below is written whenever a log exists.
                if (m_activeFastLog != null && 
                    m_activeFastLog.FastActive == true)
                {
                    m_activeFastLog.BeforeDate = dateStamp;
                    m_activeFastLog.Dirty = true;
                }
            }
        }

        else
        {
            if (this.RightText.text.Contains("After"))
            {
                string defaultText = "After, " + dateStamp;

                if (m_activeFastLog != null)
                {
                    float endWeight = float.Parse(m_activeFastLog.EndWeight.ToString());

                    if (endWeight > -1)
                    {
                        defaultText += ": " + GoalWindow.LbsToLocalString(endWeight);
                    }
                }
                UpdateRightText(defaultText);

                if (m_activeFastLog != null)
                {
                    m_activeFastLog.AfterDate = dateStamp;
                    m_activeFastLog.Dirty = true;
                }
            }
        }
    }

    /// <summary>
    /// Adds 90 degrees to the image's current z angle and wraps to 0 once the sum passes 359, so
    /// 270 becomes 360 and then 0. The new angle is saved to the log when one exists; LeftDone and
    /// RightDone use it to restore the rotation on load.
    /// </summary>
    public void RotatePhotoTexture(bool rotateLeftTexture_)
    {
        RawImage ourImage;

        if (rotateLeftTexture_ == true)
        {
            ourImage = LeftImage;
        }
        else
        {
            ourImage = RightImage;
        }

        int newRotationValue = (int)ourImage.transform.eulerAngles.z + 90;

        if (newRotationValue > 359)
        {
            newRotationValue = 0;
        }
            ourImage.transform.eulerAngles = new Vector3(ourImage.transform.eulerAngles.x,
            ourImage.transform.eulerAngles.y, newRotationValue);

        if (m_activeFastLog == null)
            return;

        if(rotateLeftTexture_ == true)
        {
            m_activeFastLog.BeforeSelfieRotation = newRotationValue;
        }
        else
        {
            m_activeFastLog.AfterSelfieRotation = newRotationValue;
        }
        m_activeFastLog.Dirty = true;
    }
}
