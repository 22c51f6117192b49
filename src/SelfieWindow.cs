/*
 * Screen for the current log's progress selfie. On open it either downloads and shows the existing
 * picture or asks the user to take or pick a new one. A new picture is scaled to 750 pixels wide,
 * previewed, and can be rotated. Approving it encodes the preview as a JPEG, encrypts it with the
 * log's selfie key, attaches it to the log as a cloud file and marks the log dirty. When online,
 * DoSave then waits for syncing to finish before closing the window.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class SelfieWindow : UIState
{
    public GameObject PreviewPanel;
    public RawImage PreviewImage;
    public GameObject RotationButtons;

    public SelfieWindow()
        : base()
    {

    }
    private void Start()
    {
        StartCoroutine(LoadIn());
    }
    IEnumerator LoadIn()
    {
        yield return null;
        if (LocalUser.Instance.CurrentLog.HasSelfie)
        {
            // The handler unsubscribes itself when it first runs, so each request is handled once.
            LocalUser.Instance.CurrentLog.Selfie.OnFileReady += LocalUser_Instance_CurrentLog_Selfie_OnFileReady;
            LocalUser.Instance.CurrentLog.Selfie.FileType = CloudFileReference.SupportedType.ByteArray;
            LocalUser.Instance.CurrentLog.Selfie.Request();
            RotationButtons.SetActive(true);
        }
        else
        {
            PromptForPicture();
        }

        // The tutorial message shows only once: the flag defaults to true and is cleared after it
        // is shown.
        if (SaveSystem.GetBool("SelfieTutorial", true))
        {
            Toolbar.Instance.ShowMessage("Welcome to the selfie window! Use it to privately take progres pics and see how you're doing! Please Note: Your pictures are safely encrypted on our servers. Not even customer service can see them!", "OK", string.Empty);
            SaveSystem.SetBool("SelfieTutorial", false);
        }
    }

    private void LocalUser_Instance_CurrentLog_Selfie_OnFileReady(object sender, EventArgs e)
    {
        LocalUser.Instance.CurrentLog.Selfie.OnFileReady -= LocalUser_Instance_CurrentLog_Selfie_OnFileReady;
        Texture2D tex = LocalUser.Instance.CurrentLog.SelfieImage;
        // A null image shows an error and leaves the preview unchanged.
        if (tex == null)
        {
            Toolbar.Instance.ShowMessage("There was an error loading your selfie. Please try again or contact support if problems persist.", "OK", string.Empty);
            return;
        }

        PreviewImage.texture = tex;

        // The aspect ratio follows the texture; for example, 750 by 1000 gives 0.75.
        PreviewImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)tex.width / (float)tex.height;

    }

    private void PromptForPicture()
    {
        Popup p = Toolbar.Instance.PushPopup("How would you like to take your selfie?", "Selfie");

        // PictureType receives 3 for the camera button and 2 for the gallery button. Any other
        // result, including Cancel, does nothing.
        p.Setup("Cancel", "Load from Gallery", "Take a Picture", PictureType);
    }

    private void PictureType(int result)
    {
        if (result == 3)
        {
            // Once permission has been asked before, the picker opens directly. The first request
            // goes through GetImageAndLoseFocus instead.
            if (LocalUser.Instance.HasAskedCameraUse)
            {
                BelmelorNative.Instance.ImagePickerOpenCamera(GotPic);
            }
            else
            {
                //We need to stop the activity in order avoid the crash issue
                StartCoroutine(GetImageAndLoseFocus(true));
            }
        }
        else if (result == 2)
        {
            if (LocalUser.Instance.HasAskedImageUse)
            {
                BelmelorNative.Instance.ImagePickerOpenGallery(GotPic);
            }
            else
            { 
                //We need to stop the activity in order avoid the crash issue
                StartCoroutine(GetImageAndLoseFocus(false));
            }
        }
    }

    /// <summary>
    /// Opens the chosen picker at the end of one frame, then again at the end of the next frame.
    /// Only after the second call does it record that permission has been asked.
    /// </summary>
    IEnumerator GetImageAndLoseFocus(bool usingCamera_)
    {
        yield return new WaitForEndOfFrame();
        if (usingCamera_)
        {
            BelmelorNative.Instance.ImagePickerOpenCamera(GotPic);
        }
        else
        {
            BelmelorNative.Instance.ImagePickerOpenGallery(GotPic);
        }

        yield return new WaitForEndOfFrame();

        if (usingCamera_)
        {
            BelmelorNative.Instance.ImagePickerOpenCamera(GotPic);
            LocalUser.Instance.HasAskedCameraUse = true;
        }
        else
        {
            BelmelorNative.Instance.ImagePickerOpenGallery(GotPic);
            LocalUser.Instance.HasAskedImageUse = true;
        }

    }

    private void GotPic(Texture2D pic)
    {
        Debug.LogError("Got into GotPIC in SelfieWindow");
        if (pic == null)
        {
            Debug.LogError("GotPic in SelfieWindow was null");

            return;
        }
        
        // Scales to a fixed width of 750 while keeping the aspect ratio, so a 3000 by 4000 picture
        // becomes 750 by 1000.
        float ratio = 750.0f / pic.width;

        TextureScale.Bilinear(pic, 750, Mathf.RoundToInt((float)pic.height * ratio));
        
        // The scaled picture is only previewed here; nothing is stored until ApproveImage.
        PreviewImage.texture = pic;
        BelmelorHelper.UpdateRawAspectRatio(PreviewImage);
        RotationButtons.SetActive(true);

        
        Debug.LogError("GotPic in SelfieWindow was not Null, going into saving now");
    }

    public void ApproveImage()
    {
        // The preview is encoded as a JPEG at quality 95 and encrypted with the log's selfie key
        // before being attached to the log.
        byte[] data = (PreviewImage.texture as Texture2D).EncodeToJPG(95);
        byte[] enc = Belmelor.Crypto.encrypt(data, LocalUser.Instance.CurrentLog.SelfieKey);
        LocalUser.Instance.CurrentLog.Selfie = new CloudFileReference("Selfie.jpg", enc);
        LocalUser.Instance.CurrentLog.Selfie.FileType = CloudFileReference.SupportedType.ByteArray;
        LocalUser.Instance.CurrentLog.Dirty = true;
        // When offline, no save wait starts and the window stays open.
        if (ConnectionMonitor.IsOnline)
        {
            StartCoroutine(DoSave());
        }
    }


    IEnumerator DoSave()
    {
        IsLoading = true;
        LoadingMessage = "Saving selfie...";

        System.DateTime start = System.DateTime.Now;
        // Polls each frame until the log is neither dirty nor syncing. After 15 seconds it stops
        // waiting, closes the window and shows an error.
        while (LocalUser.Instance.CurrentLog.Dirty || LocalUser.Instance.CurrentLog.Syncing)
        {
            if(System.DateTime.Now.Subtract(start).TotalSeconds > 15)
            {
                IsLoading = false;
                PopFromStack();
                Toolbar.Instance.ShowMessage("There was an error saving your Selfie. Please try again later or contact support.", "OK", string.Empty);
                yield break;
            }

            yield return null;
        }
        IsLoading = false;
        LoadingMessage = string.Empty;
        PopFromStack();

    }


    public void RetakeImage()
    {
        // An existing selfie must be confirmed for deletion first; otherwise the picture prompt
        // opens directly.
        if (LocalUser.Instance.CurrentLog.HasSelfie)
        {
            Toolbar.Instance.ShowYesNoDialog("Permanently delete this image?", DeleteResult, string.Empty);
        }
        else
        {
            PromptForPicture();
        }
    }

    private void DeleteResult(int val)
    {
        // A result of 1 keeps the current picture.
        if (val == 1)
        {
            return;
        }

        // The selfie is replaced by a reference with null data, and then a new picture is
        // requested.
        LocalUser.Instance.CurrentLog.Selfie = new CloudFileReference("Selfie.jpg", null);
        PromptForPicture();
    }

    public void SaveToDevice()
    {
        if (PreviewImage.texture != null)
        {
            BelmelorNative.Instance.ImageSaveToGallery(PreviewImage.texture as Texture2D, string.Empty, string.Empty);

            Toolbar.Instance.ShowMessage("Saved!", "OK", "Selfie");
        }
        else
        {
            Toolbar.Instance.ShowMessage("Please take a picture in order to save your selfie.", "OK", "No Selfie");
        }
    }

    public void RotateLeft()
    {
        if (PreviewImage.texture != null)
        {
            // Replaces the texture with the rotated one and recomputes the aspect ratio from its
            // new width and height.
            PreviewImage.texture = TextureScale.rotateTexture(PreviewImage.texture as Texture2D);
            float ratio = (float)PreviewImage.texture.width / (float)PreviewImage.texture.height;
            PreviewImage.GetComponent<AspectRatioFitter>().aspectRatio = ratio;
        }
    }

    public void RotateRight()
    {
        // A right rotation is done as three left rotations, so each one runs RotateLeft three
        // times.
        RotateLeft();
        RotateLeft();
        RotateLeft();
    }
}
