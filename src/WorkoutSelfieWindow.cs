/*
 * Shows, captures, rotates and stores a progress photo for one exercise log, chosen by the ID the
 * toolbar recorded before pushing this window. One frame after Start it either requests the stored
 * selfie as bytes and shows it with its saved rotation, or prompts for a new picture. A new
 * picture arrives through GotPic and is downscaled, shown, JPEG-encoded, encrypted with the log's
 * selfie key and wrapped in a fresh CloudFileReference. DoSave then shows a loading state until
 * the log is no longer dirty. The rotation buttons turn the preview and keep the log's rotation
 * count between 0 and 3.
 */
using System;
using UnityEngine;
using Belmelor;
using UnityEngine.UI;
using System.Collections;

public class WorkoutSelfieWindow : UIState
{
	public GameObject PreviewPanel;
	public RawImage PreviewImage;
	public GameObject RotationButtons;

	private ExerciseLog CurrentExerciseLog;

	void Start()
	{
		// WorkoutToolbar.PushSelfieWindow stores the selected log ID before pushing, so it is read
		// back here rather than passed in.
		CurrentExerciseLog = ExerciseLogManager.Instance.GetExerciseLog(WorkoutToolbar.Instance.GetSelectedExLogID());
		StartCoroutine(LoadIn ());
	}

	IEnumerator LoadIn()
	{
		// Yielding once defers loading and any popup to the frame after Start.
		yield return null;
		if(CurrentExerciseLog.HasSelfie)
		{
			CurrentExerciseLog.Selfie.OnFileReady += Selfie_OnFileReady;
			CurrentExerciseLog.Selfie.FileType = CloudFileReference.SupportedType.ByteArray;
			CurrentExerciseLog.Selfie.Request();
			RotationButtons.SetActive(true);
		}
		else
		{
			PromptForPicture();
		}

		// The tutorial flag defaults to true, so the welcome message appears on the first visit
		// only; the stored false hides it afterwards.
		if(SaveSystem.GetBool("SelfieTutorial", true))
		{
			WorkoutToolbar.Instance.ShowMessage("Welcome to the selfie window! Use it to privately take progres pics and see how you're doing!\r\n\r\nPlease Note: Your pictures are safely encrypted on our servers. Not even customer service can see them!", "OK", String.Empty);
			SaveSystem.SetBool("SelfieTutorial", false);
		}
	}

	void Selfie_OnFileReady (object sender, System.EventArgs e)
	{
		var fileRef = sender as CloudFileReference;
		// Unsubscribing first keeps one handler per request, so a later Request does not run this
		// twice.
		fileRef.OnFileReady -= Selfie_OnFileReady;
		Texture2D pic = CurrentExerciseLog.SelfieImage;
		PreviewImage.texture = pic;
		PreviewImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)pic.width / (float)pic.height;
		// Reapplies the saved rotation by rotating the texture SelfieRotation times; for example,
		// 2 gives two rotateTexture passes. The aspect ratio is recomputed after each pass because
		// width and height can swap.
		for(int i = 0;i < CurrentExerciseLog.SelfieRotation;i++)
		{
			PreviewImage.texture = TextureScale.rotateTexture(PreviewImage.texture as Texture2D);
			float aspectRatio = (float)PreviewImage.texture.width / (float)PreviewImage.texture.height;
			PreviewImage.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
		}
	}

	private void PromptForPicture()
	{
		Popup popup = WorkoutToolbar.Instance.PushPopup("How would you like to take your selfie?", "Selfie");
		popup.Setup("Cancel", "Load from Gallery", "Take a Picture", this.PictureType);
	}

	private void PictureType(int result)
	{
		// Results map to the popup's labels: 3 opens the camera, 2 the gallery, and anything else
		// does nothing. Before the first use of each source, the request goes through a coroutine
		// that also records that it was asked.
		if(result == 3)
        {
            if (LocalUser.Instance.HasAskedCameraUse)
            {
                BelmelorNative.Instance.ImagePickerOpenCamera(GotPic);
            }
            else
            {
                StartCoroutine(GetImageAndLoseFocus(true));
            }
		}
		else if(result == 2)
		{
            if (LocalUser.Instance.HasAskedImageUse)
            {
                BelmelorNative.Instance.ImagePickerOpenGallery(GotPic);
            }
            else
            {
                StartCoroutine(GetImageAndLoseFocus(false));
            }
		}
	}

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
		if(pic == null)
		{
			return;
		}
		float width = 750f;
		// Scales to a fixed width of 750 while keeping the aspect; for example, 3000x4000 gives a
		// ratio of 0.25 and a 750x1000 texture.
		float ratio = width / (float)pic.width;
		TextureScale.Bilinear(pic, (int)750, Mathf.RoundToInt((float)pic.height * ratio));
		PreviewImage.texture = pic;
		BelmelorHelper.UpdateRawAspectRatio(PreviewImage);

		byte[] imgData = pic.EncodeToJPG(95);
		// The JPEG bytes, at quality 95, are encrypted with the log's SelfieKey before being
		// wrapped in the new file reference.
		byte[] encrpImg = Crypto.encrypt(imgData, CurrentExerciseLog.SelfieKey);

		RotationButtons.SetActive(true);
		CurrentExerciseLog.Selfie.FileType = CloudFileReference.SupportedType.ByteArray;
		CurrentExerciseLog.Selfie = new CloudFileReference(CurrentExerciseLog.LogNumber + "Selfie" + ".jpg", encrpImg);
		StartCoroutine(DoSave());
	}

	public void ApproveImage()
	{
		CurrentExerciseLog.Dirty = true;
		PopFromStack();
	}

	IEnumerator DoSave()
	{
		IsLoading = true;
		LoadingMessage = "Saving...";
		DateTime start = DateTime.Now;
		// Waits until the log is no longer dirty; after 5 seconds it shows the error and stops.
		while(CurrentExerciseLog.Dirty)
		{
			if(DateTime.Now.Subtract(start).TotalSeconds > 5.0)
			{
				IsLoading = false;
				PopFromStack();
				WorkoutToolbar.Instance.ShowMessage("There was an error saving your Selfie. Please try again later or contact support.", "OK", String.Empty);
				yield break;
			}
			yield return null;
		}
		IsLoading = false;
		LoadingMessage = String.Empty;
	}

	public void RetakeImage()
	{
		if(CurrentExerciseLog.HasSelfie)
		{
			WorkoutToolbar.Instance.ShowYesNoDialog("Permanently delete this image?", DeleteResult, String.Empty);
		}
		else
		{
			PromptForPicture();
		}
	}

	void DeleteResult(int val)
	{
		if(val == 2)
		{
			// Deletion replaces the reference with one under the same file name but no data, then
			// reopens the picture prompt.
			CurrentExerciseLog.Selfie = new CloudFileReference(CurrentExerciseLog.LogNumber + "Selfie" + ".jpg", null);
			PromptForPicture();
		}
	}

	public void SaveToDevice()
	{
		if(PreviewImage.texture != null)
		{
			BelmelorNative.Instance.ImageSaveToGallery(PreviewImage.texture as Texture2D, String.Empty, String.Empty);
			WorkoutToolbar.Instance.ShowMessage("Saved!", "OK", "Selfie");
		}
		else
		{
			WorkoutToolbar.Instance.ShowMessage("Please take a picture in order to save your selfie.", "OK", "No Selfie");
		}
	}

	public void RotateLeft()
	{
		if(PreviewImage.texture != null)
		{
			PreviewImage.texture = TextureScale.rotateTexture(PreviewImage.texture as Texture2D);
			float aspectRatio = (float)PreviewImage.texture.width / (float)PreviewImage.texture.height;
			PreviewImage.GetComponent<AspectRatioFitter>().aspectRatio = aspectRatio;
			// The log keeps a count of rotation steps that wraps from 4 back to 0.
			CurrentExerciseLog.SelfieRotation++;
			if(CurrentExerciseLog.SelfieRotation > 3)
			{
				CurrentExerciseLog.SelfieRotation = 0;
			}
		}
	}

	public void RotateRight()
	{
		// Three single steps stand in for one step the other way: from count 1 the count goes to
		// 2, then 3, then wraps to 0.
		RotateLeft();
		RotateLeft();
		RotateLeft();
	}
}
