/*
 * Builds a before/after image from the user's day-log selfies, with captions and a weight-change
 * line. AutoGenerate takes the first and last logs that have selfies and requests each image,
 * which LeftDone and RightDone place once loaded. Either picture can be replaced from the gallery,
 * and any caption can be edited through a string popup. Saving and sharing both capture the
 * RenderWindow area from the screen at end of frame into m_generatedImage, then may ask whether
 * that image can be submitted. The picture buttons show only while their slot is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class BeforeAfter : UIState
{
    public RectTransform RenderWindow;

    public RawImage LeftImage;
    public RawImage RightImage;
    public Text UserText;
    public Text LeftText;
    public Text RightText;
    public Button LeftPicButton;
    public Button RightPicButton;

    /// <summary>
    /// These hold the first and last selfie logs. m_rightLog stays null when only one selfie
    /// exists.
    /// </summary>
    DayLog m_leftLog;
    DayLog m_rightLog;
    /// <summary>
    /// The last screen capture, which NameResult uploads.
    /// </summary>
    Texture2D m_generatedImage;

    void Start()
    {
        StartCoroutine(AutoGenerate());
    }

    IEnumerator AutoGenerate()
    {
        List<DayLog> logs = LocalUser.Instance.DayLogsWithSelfies;
        if (logs.Count == 0)
        {
            LeftText.text = "No Selfie";
            RightText.text = "No Selfie";
            UserText.text = "Set in the Day Log!";
            Toolbar.Instance.ShowMessage("It looks like we don't have any selfies of you. Add them to your Day Log and track your progress visually!", "OK");
            yield break;
        }

        if (logs.Count == 1)
        {
            RightText.text = "No Selfie";
            Toolbar.Instance.ShowMessage("It looks like we only have one selfie of you. Add more in your Day Log and track your progress visually!", "OK");
        }

        // The default change is profile start weight minus current weight, in pounds, so a
        // positive value means weight lost.
        float diff = LocalUser.Instance.StartWeightInLbs - LocalUser.Instance.CurrentWeightInLbs;
        float leftWeight = LocalUser.Instance.StartWeightInLbs;
        float rightWeight = LocalUser.Instance.CurrentWeightInLbs;
        string label = " Lb";
        if (LocalUser.Instance.UsesMetric == true)
        {
            label = " KG";
        }

        if (logs.Count >= 1)
        {
            DayLog log = logs[0];
            if (log.Registered == false)
            {
                // Waits two frames if the log is unregistered, then continues whether or not it
                // has registered.
                yield return null; yield return null;
            }

            m_leftLog = log;
            // The handler is attached before Request so LeftDone runs when the file is ready, and
            // LeftDone detaches it again.
            m_leftLog.Selfie.OnFileReady += LeftDone;
            m_leftLog.Selfie.FileType = CloudFileReference.SupportedType.ByteArray;
            m_leftLog.Selfie.Request();
            
            float weight = m_leftLog.WeightRecord;
            // A zero recorded weight falls back to the profile start weight. Weights are treated
            // as pounds and converted for metric users.
            if (weight < float.Epsilon)
            {
                weight = LocalUser.Instance.StartWeightInLbs;
            }
            if (LocalUser.Instance.UsesMetric == true)
            {
                weight = GoalWindow.PoundsToKG(weight);
            }

            // "###0.#" keeps at most one decimal, so 150 lbs in metric (68.04 kg) shows as "Day 1:
            // 68 KG".
            LeftText.text = "Day " + m_leftLog.Day + ": " + weight.ToString("###0.#") + label;
        }

        if (logs.Count >= 2)
        {
            // The last log with a selfie is the "after" picture.
            DayLog log = logs[logs.Count - 1];
            if (log.Registered == false)
            {
                yield return null; yield return null;
            }

            m_rightLog = log;
            m_rightLog.Selfie.OnFileReady += RightDone;
            m_rightLog.Selfie.FileType = CloudFileReference.SupportedType.ByteArray;
            m_rightLog.Selfie.Request();

            float weight = m_rightLog.WeightRecord;
            if (weight < float.Epsilon)
            {
                weight = LocalUser.Instance.CurrentWeightInLbs;
            }
            if (LocalUser.Instance.UsesMetric == true)
            {
                weight = GoalWindow.PoundsToKG(weight);
            }

            RightText.text = "Day "+ m_rightLog.Day + ": " + weight.ToString("###0.#") + label;
        }

        string weightLabel = " Lbs";

        // Converts the profile-based difference before it can be replaced below.
        if (LocalUser.Instance.UsesMetric == true)
        {
            diff = GoalWindow.PoundsToKG(diff);
            weightLabel = " KG";
        }

        if (m_leftLog != null && m_rightLog != null)
        {
            // With two selfies, the change is taken from the two logs' WeightRecord values,
            // without the zero fallback used for the captions.
            diff = m_leftLog.WeightRecord - m_rightLog.WeightRecord;
            if (LocalUser.Instance.UsesMetric == true)
            {
                diff = GoalWindow.PoundsToKG(diff);
            }
        }

        // Zero falls into the gained branch. A diff of -3.5 is flipped and shown as "3.5 Lbs
        // gained so far!".
        if( diff > 0)
        {
            UserText.text = diff.ToString("####0.#") + weightLabel +" lost so far!";
        }
        else
        {
            diff = diff * -1.0f;
            UserText.text = diff.ToString("####0.#") + weightLabel + " gained so far!";
        }

        // The selfies may still be loading here, so LeftDone and RightDone repeat this check.
        LeftPicButton.gameObject.SetActive(LeftImage.texture == null);
        RightPicButton.gameObject.SetActive(RightImage.texture == null);
    }

    void LeftDone(object sender, System.EventArgs e)
    {
        CloudFileReference reference = sender as CloudFileReference;
        reference.OnFileReady -= LeftDone;

        Texture2D texture = m_leftLog.SelfieImage;
        LeftImage.texture = texture;
        // Keeps the image's proportions, so a 1080x1920 texture gives 0.5625.
        LeftImage.GetComponent<AspectRatioFitter>().aspectRatio = ((float)texture.width) / texture.height;

        LeftPicButton.gameObject.SetActive(LeftImage.texture == null);
        RightPicButton.gameObject.SetActive(RightImage.texture == null);
    }

    void RightDone(object sender, System.EventArgs e)
    {
        CloudFileReference reference = sender as CloudFileReference;
        reference.OnFileReady -= RightDone;

        Texture2D texture = m_rightLog.SelfieImage;
        RightImage.texture = texture;
        RightImage.GetComponent<AspectRatioFitter>().aspectRatio = ((float)texture.width) / texture.height;

        LeftPicButton.gameObject.SetActive(LeftImage.texture == null);
        RightPicButton.gameObject.SetActive(RightImage.texture == null);
    }

    public void ChangeUserText()
    {
        // Each popup starts from the current text, and its callback replaces the caption.
        StringPopup popup = Toolbar.Instance.PushStringPopup("What should your picture say?");
        popup.StartingString = UserText.text;
        popup.OnClosedCallback = UpdateUserText;
    }

    void UpdateUserText(string value)
    {
        UserText.text = value;
    }

    public void ChangeLeftText()
    {
        StringPopup popup = Toolbar.Instance.PushStringPopup("Before Picture Caption");
        popup.StartingString = LeftText.text;
        popup.OnClosedCallback = UpdateLeftText;
    }

    void UpdateLeftText(string val)
    {
        LeftText.text = val;
    }

    public void ChangeRightText()
    {
        StringPopup popup = Toolbar.Instance.PushStringPopup("After Picture Caption");
        popup.StartingString = RightText.text;
        popup.OnClosedCallback = UpdateRightText;
    }

    void UpdateRightText(string val)
    {
        RightText.text = val;
    }

    public void SaveImage()
    {
        // Both slots need a texture, whether it came from a selfie or from the gallery.
        if (LeftImage.texture == null || RightImage.texture == null)
        {
            Toolbar.Instance.ShowMessage("You need to set both images before you can save the pic. Tap the camera to take a pic!", "OK");
            return;
        }

        StartCoroutine(DoSaveImage());
    }

    /// <summary>
    /// After waiting one frame, each pass waits for end of frame so ReadPixels sees the finished
    /// frame, and the loop repeats until GetRender returns a texture.
    /// </summary>
    IEnumerator DoSaveImage()
    {
        yield return null;

        bool success = false;
        do
        {
            yield return new WaitForEndOfFrame();
            Texture2D texture = GetRender();

            if (texture != null)
            {
                BelmelorNative.Instance.ImageSaveToGallery(texture);
                success = true;
            }
        }
        while (success == false);
        PromptForFairUse();
    }

    Texture2D GetRender()
    {
        Rect rect = BelmelorHelper.GetScreenRectFromRectTransform(RenderWindow);
        Vector2 pos = rect.position;
        // The capture rect is moved up by a quarter of its height, so a rect at y 200 with height
        // 800 is read from y 400.
        rect.position = new Vector2(pos.x, pos.y + rect.height * 0.25f);

        // RGB24 without mipmaps. ReadPixels copies the rect from the current screen, and Apply
        // uploads the pixels.
        Texture2D texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        texture.ReadPixels(rect, 0, 0);
        texture.Apply();
        m_generatedImage = texture;
        return texture;
    }

    public void ShareImage(int val)
    {
        StartCoroutine(DoShareImage(val));
    }

    /// <summary>
    /// Captures the image the same way as saving, records a custom analytics event named SharedPic,
    /// then runs the same promotional-use prompt.
    /// </summary>
    IEnumerator DoShareImage(int service)
    {
        yield return null;

        bool success = false;
        do
        {
            yield return new WaitForEndOfFrame();
            Texture2D texture = GetRender();

            if (texture != null)
            {
                string sName = "SharedPic";
                UnityEngine.Analytics.Analytics.CustomEvent(sName);
                success = true;
            }
        }
        while (success == false);
        PromptForFairUse();
    }

    void PromptForFairUse()
    {
        // This asks only when the user has at least two day-log selfies, even if gallery images
        // were used.
        if (LocalUser.Instance.DayLogsWithSelfies.Count >= 2)
        {
            Toolbar.Instance.ShowYesNoDialog("Image Created!\r\n\r\nIs it okay if we use this photo for promotional purposes?", FairUseResult);
        }
    }

    void FairUseResult(int val)
    {
        // A result of 2 opens the name prompt, and any other value ends here.
        if (val == 2)
        {
            StringPopup popup = Toolbar.Instance.PushStringPopup("Awesome! Feel free to add your name and/or Twitter handle below.");
            popup.OnClosedCallback = NameResult;
        }
    }

    void NameResult(string val)
    {
        // The trimmed text becomes the image's display name, and an email is attached only for
        // users with an account.
        val = val.Trim();

        if (m_generatedImage)
        {
            FairUseImage image = new FairUseImage();
            image.Image = new CloudFileReference("fairuse", m_generatedImage);
            image.DisplayName = val;
            if (FitnessUser.Instance.HasAccount == true)
            {
                image.Email = FitnessUser.Instance.Username;
            }
            image.Register(ThankUser);
        }
    }

    void ThankUser(SyncObject appObj, bool failed)
    {
        // The thank-you shows whether or not the upload failed.
        Toolbar.Instance.ShowMessage("Image has been sent to our admins. Thank you for sharing!", "OK");
    }

    public void PickLeftImage()
    {
        BelmelorNative.Instance.ImagePickerOpenGallery(LeftPicked);
    }

    void LeftPicked(Texture2D result)
    {
        // A null result means no image was picked, so the slot keeps its current picture.
        if (result == null)
        {
            return;
        }
        
        Texture2D texture = result;
        // Rescales to a width of 750 with the ratio kept: 1500x2000 gives a scale of 1.333 and
        // 750x1000.
        float scale = ((float)texture.height) / ((float)texture.width);
        TextureScale.Bilinear(texture, 750, (int)(750 * scale));

        LeftImage.texture = texture;
        LeftImage.GetComponent<AspectRatioFitter>().aspectRatio = ((float)texture.width) / texture.height;

        LeftPicButton.gameObject.SetActive(LeftImage.texture == null);
        RightPicButton.gameObject.SetActive(RightImage.texture == null);
    }

    public void PickRightImage()
    {
        BelmelorNative.Instance.ImagePickerOpenGallery(RightPicked);
    }

    /// <summary>
    /// Mirrors LeftPicked for the right slot.
    /// </summary>
    void RightPicked(Texture2D result)
    {
        if (result == null)
        {
            return;
        }

        Texture2D texture = result;
        float scale = ((float)texture.height) / ((float)texture.width);
        TextureScale.Bilinear(texture, 750, (int)(750 * scale));

        RightImage.texture = texture;
        RightImage.GetComponent<AspectRatioFitter>().aspectRatio = ((float)texture.width) / texture.height;

        LeftPicButton.gameObject.SetActive(LeftImage.texture == null);
        RightPicButton.gameObject.SetActive(RightImage.texture == null);
    }
}
