/*
 * Wires UI controls to BelmelorNative calls for date, time and list pickers, mail, local
 * notifications, ads and image picking and saving, and writes each result or cancellation into a
 * Text field. Start registers ImagePickerCallback as the native image picker delegate, and the
 * gallery and camera calls pass the same callback. The network section saves a SaveableSyncObject
 * with Register and keeps it in m_originalSaveable. The read and timestamp-shift methods need that
 * save to have succeeded first. The shift methods move its LastSavedUTC a day back or forward, and
 * the read copies that stamp onto a freshly loaded copy and reports whether local data was used.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.IO;
using System.ComponentModel;



public class BelmelorNativeManager : MonoBehaviour
{
    [Header("Picker")]
    public Text DateResult;
    public Text TimeResult;
    public Text CustomResult;
    public Text ListResultText;

    [Header("Mail")]
    public InputField To;
    public InputField Subject;
    public InputField Body;

    [Header("Image Picker")]
    public Image ImagePicked;

    [Header("Ads")]
    public Text AdRewardText;

    /// <summary>
    /// Shared by the native custom list and the toolbar popup; the native callback reads the chosen
    /// entry back from this array by the index it returns.
    /// </summary>
    private string[] _itemList = { "item 1", "item 2", "item 3" };

    private void Start()
    {
        // Set once at startup so the native side has ImagePickerCallback as its image result
        // handler.
        BelmelorNative.Instance.ImagePickerDelegate = ImagePickerCallback;
    }

    #region Custom Date/Time Picker

    /// <summary>
    /// Starts the picker at the current moment; a chosen value is shown as short date, " @ ", short
    /// time in the current culture.
    /// </summary>
    public void PickDateAndTime(Text result)
    {
        BelmelorNative.Instance.PickDateAndTime(DateTime.Now, (DateTime obj) =>
                                             {
                                                 result.text = obj.ToShortDateString() + " @ " + obj.ToShortTimeString();
                                             },
                                             () =>
                                             {
                                                 result.text = "Cancelled";
                                             });
    }

    public void PickDate(UnityEngine.Object button)
    {
        BelmelorNative.Instance.PickDate(DateTime.Now, (DateTime val) =>
                                     {
                                         // Four-digit year, then two-digit month and day, joined
                                         // by hyphens.
                                         DateResult.text = val.ToString("yyyy-MM-dd");
                                     },
                                     () =>
                                     {
                                         DateResult.text = "Canceled";
                                     });
    }

    public void PickTime(UnityEngine.Object button)
    {
        BelmelorNative.Instance.PickTime(DateTime.Now, (DateTime val) =>
                                     {
                                         // H:mm is 24-hour with no leading zero on the hour, so
                                         // 9:05 or 21:05.
                                         TimeResult.text = val.ToString("H:mm");
                                     },
                                     () =>
                                     {
                                         TimeResult.text = "Canceled";
                                     });
    }

    public void PickCustomList(UnityEngine.Object button)
    {
        BelmelorNative.Instance.PickCustomList(_itemList, (long val) =>
                                           {
                                               // The returned position is used directly as the
                                               // array index, so 0 shows "item 1".
                                               CustomResult.text = _itemList[val];
                                           },
                                           () =>
                                           {
                                               CustomResult.text = "Canceled";
                                           });
    }

    public void PushListPopup()
    {
        // Uses the in-app toolbar popup rather than native UI, filled with the same items as the
        // native list.
        ListSelectionPopup popup = Toolbar.Instance.PushSelectionPopup("Pick an item");
        foreach (string value in _itemList)
        {
            // Each item string is passed as both of the first two AddData arguments.
            popup.AddData(value, value, false);
        }

        // The callback shows the selected object's string form.
        popup.ItemSelectedCallback = (object value) =>
        {
            ListResultText.text = value.ToString();
        };
    }

    #endregion

    #region Email

    public void MailSend()
    {
        // Sends the three input fields' text in the order recipient, subject, body.
        BelmelorNative.Instance.MailSend(To.text, Subject.text, Body.text, false);
    }

    private void MailCallback(object sender, AsyncCompletedEventArgs e)
    {
        // Cancellation and error are both treated as failure and log the error's message; anything
        // else logs that the mail was sent.
        if (e.Cancelled || e.Error != null)
        {
            Debug.Log("Error: " + e.Error.Message);
        }
        else
        {
            Debug.Log("Email sent");
        }
    }

    #endregion

    #region Local Notifications

    public void LocalNotificationsCancelAll()
    {
        BelmelorNative.Instance.LocalNotificationsCancelAll();
    }

    public void LocalNotificationSend()
    {
        // Schedules one notification five seconds from now with a fixed title and body.
        BelmelorNative.Instance.LocalNotificationSend(TimeSpan.FromSeconds(5), "Notification", "Notification with app icon");
    }

    #endregion

    #region AdMob

    public void AdsRequestInterstitial()
    {
        BelmelorNative.Instance.AdsLoadInterstitial();
    }

    public void AdsShowReward()
    {
        BelmelorNative.Instance.ShowRewardAd((GoogleMobileAds.Api.Reward reward) =>
                                         {
                                             // Shows the reward's type and amount separated by " :
                                             // ", for example "coins : 10".
                                             AdRewardText.text = reward.Type + " : " + reward.Amount;
                                         });
    }

    public void AdsRequestBanner()
    {
        BelmelorNative.Instance.AdsShowBanner();
    }

    public void AdsDestroyBanner()
    {
        BelmelorNative.Instance.AdsDestroyBanner();
    }

    #endregion

    public void ImagePickerFromGallery()
    {
        BelmelorNative.Instance.ImagePickerOpenGallery(ImagePickerCallback);
    }

    public void ImagePickerFromCamera()
    {
        BelmelorNative.Instance.ImagePickerOpenCamera(ImagePickerCallback);
    }

    private void ImagePickerCallback(Texture2D result)
    {
        // Wraps the whole texture in a sprite: the rect runs from (0,0) to the texture's width and
        // height, and the pivot is the bottom-left corner.
        ImagePicked.sprite = Sprite.Create(result, new Rect(Vector2.zero, new Vector2(result.width, result.height)), Vector2.zero);
    }

    public void ImageSaveToGallery()
    {
        // The as cast gives null when the Image's main texture is not a Texture2D; the two
        // remaining arguments are empty strings.
        BelmelorNative.Instance.ImageSaveToGallery(ImagePicked.mainTexture as Texture2D, string.Empty, string.Empty);
    }

    public void NetworkCreateUser(Text result)
    {
        // Shows a placeholder until the callback replaces it with the error text on failure or the
        // current Parse user's object ID on success.
        result.text = "Testing...";
        FitnessUser.Instance.CreateAnonUser((bool failed, string error) =>
        {
            if (failed)
            {
                result.text = "FAIL: " + error;
            }
            else
            {
                result.text = "SUCCESS: " + Parse.ParseUser.CurrentUser.ObjectId;
            }
        });
    }

    /// <summary>
    /// Set only after a successful save; the read and timestamp methods check it for null and show
    /// "Save First" otherwise.
    /// </summary>
    private SaveableSyncObject m_originalSaveable;
    public void NetworkSaveObject(Text result)
    {
        SaveableSyncObject testObj = new SaveableSyncObject();
        // The timestamped string lets a later read show which save it came from.
        testObj.Set("TestString", "Success! " + DateTime.Now.ToShortTimeString());
        // On success the callback shows the assigned ServerID and keeps the object for the later
        // network tests.
        testObj.Register((SyncObject obj, bool failed) =>
                         {
                             if (failed)
                             {
                                 result.text = "Save failed!";
                             }
                             else
                             {
                                 result.text = "Saved: " + testObj.ServerID;
                                 m_originalSaveable = testObj;
                             }
                         });
    }

    public void NetworkReadNewestObject(Text result)
    {
        if (m_originalSaveable == null)
        {
            result.text = "No OBJ: Save First";
            return;
        }

        // Loads a separate copy from the original's save path; null means the local file could not
        // be loaded.
        SaveableSyncObject testObj = SaveableSyncObject.CreateFromFile<SaveableSyncObject>(m_originalSaveable.SavePath);
        if (testObj == null)
        {
            result.text = "Local Load Failed";
            return;
        }

        // Copies the original's stamp, including any one-day shift, onto the copy before Register,
        // so the result reflects an older or newer local timestamp.
        testObj.LastSavedUTC = m_originalSaveable.LastSavedUTC;
        testObj.Register((SyncObject obj, bool failed) =>
                         {
                             if (failed)
                             {
                                 result.text = "Network Load Failed";
                             }
                             else
                             {
                                 // UsingLocalData, read after Register completes, decides which
                                 // source is reported.
                                 result.text = testObj.UsingLocalData ? "Read Local" : "Read Network";
                             }
                         });
    }

    public void NetworkMakeServerNewest(Text result)
    {
        if (m_originalSaveable == null)
        {
            result.text = "No OBJ: Save First";
            return;
        }
        // Moves the local stamp back one day, so 12:00 becomes 12:00 on the previous day and the
        // local copy looks older.
        m_originalSaveable.LastSavedUTC = m_originalSaveable.LastSavedUTC.AddDays(-1);
    }

    public void NetworkMakeLocalNewest(Text result)
    {
        if (m_originalSaveable == null)
        {
            result.text = "No OBJ: Save First";
            return;
        }
        // Moves the local stamp forward one day so the local copy looks newer.
        m_originalSaveable.LastSavedUTC = m_originalSaveable.LastSavedUTC.AddDays(1);
    }
}
