/*
 * Shows a food's nutrition values and their share of the user's daily goals, and keeps the icon up
 * to date. SetFood fills the text fields and moves the OnUpdated subscription from the previous
 * food to the new one. OnDestroy removes that subscription, and Refresh repeats SetFood on the
 * current food. The icon can be replaced from the icon picker, and branded foods with a
 * non-default icon can be reported.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class NutritionLabel : MonoBehaviour {
	
	public Text NameField;
	public Text ServingSize;
	public Text ServingSizeType;
	public Text Category;
	public Text Calories;
	public Text CaloriesPercent;
	public Text Fat;
	public Text FatPercent;
	public Text Carbs;
	public Text CarbsPercent;
	public Text Fiber;
	public Text Protein;
	public Text ProteinPercent;
	public Image Icon;
	public Button ReportButton;
	public Toggle FavoriteToggle;

	public BaseFood MyFood { get; private set; }
	
	public void SetFood(BaseFood f)
	{
		if (f == null) {
			Debug.LogError("WTF!? Food is NULL!");
			return;
		}
		
		// A name containing " - <size> <unit>" loses that part, which changes the food's own
		// DisplayName; for size 40 and unit "g", "Oats - 40 g" becomes "Oats".
		string serving = " - " + f.ServingSizeWeight + " " + f.ServingSizeLabelWeight; 
		if (f.DisplayName.Contains(serving))
		{
			f.DisplayName = f.DisplayName.Replace(serving, string.Empty);
		}
		if (NameField != null) NameField.text = f.DisplayName;
		ServingSize.text = f.ServingSizeWeight.ToString();
		ServingSizeType.text = f.ServingSizeLabelWeight;
		Category.text = (f.Category == "custom") ? "My Foods" : f.Category;
		Calories.text = f.Calories.ToString();
		Fat.text = f.Fat.ToString("####0.#");
		Carbs.text = f.Carbs.ToString("####0.#");
		Protein.text = f.Protein.ToString("####0.#");
		Fiber.text = f.Fiber.ToString("####0.#");
		
		// Each percentage is the amount divided by the user's goal, e.g. 500 calories against a
		// 2000 goal shows 25%.
		float cals = (float)f.Calories / (float)LocalUser.Instance.CalorieGoal;
		float fat = f.Fat / LocalUser.Instance.FatGoal;
		float carbs = f.Carbs / LocalUser.Instance.CarbGoal;
		float protein = f.Protein / LocalUser.Instance.ProteinGoal;
		
		CaloriesPercent.text = Mathf.RoundToInt(cals * 100) + "%";
		FatPercent.text = Mathf.RoundToInt(fat * 100) + "%";
		CarbsPercent.text = Mathf.RoundToInt(carbs * 100) + "%";
		ProteinPercent.text = Mathf.RoundToInt(protein * 100) + "%";

		if (MyFood != null) {
			MyFood.OnUpdated -= OnFoodUpdated;
		}
		MyFood = f;
		
		Icon.sprite = f.IconSprite;
		if (Icon.sprite == null) {
			Icon.sprite = IconManager.Instance.DefaultSprite;
		}
		
		if (ReportButton != null) {
			// Reporting is offered only for branded foods whose icon is not the default sprite.
			ReportButton.gameObject.SetActive(f is BrandedFood && f.IconSprite != IconManager.Instance.DefaultSprite);
		}

		if (FavoriteToggle != null) {
			FavoriteToggle.isOn = LocalUser.Instance.IsFavorite(MyFood.ID);
		}

		// One handler is kept on the current food only; the previous food's handler is removed above.
		f.OnUpdated += OnFoodUpdated;
	}

	private void OnFoodUpdated(object sender, EventArgs e)
	{
		UpdateImage();
	}

	private void OnDestroy()
	{
		if (MyFood != null) {
			MyFood.OnUpdated -= OnFoodUpdated;
		}
	}

	public void UpdateImage()
	{
		if (MyFood != null && MyFood.IconSprite != null)
		{
			Icon.sprite = MyFood.IconSprite;
		}
	}

	public void Refresh()
	{
		SetFood(MyFood);
	}

	public void TakePic()
	{
		Toolbar.Instance.PushIconPicker(delegate(Sprite image) {
			Sprite sprite;
			// Instantiate adds "(Clone)" to names, so it is removed before looking up a stock
			// icon.
			string name = image.name.Replace("(Clone)", string.Empty);

			if (IconManager.Instance.GetSpriteByName(name, out sprite)) {
				// User picked an icon
				MyFood.IconName = name;
				Icon.sprite = sprite;
			}
			else if ((image.texture as Texture2D).width > 0) {
				MyFood.IconName = string.Empty;
				MyFood.Icon = new CloudFileReference("icon", image.texture as Texture2D);
				
				UpdateImage();
			}
			else {
				// failure
				MyFood.IconName = string.Empty;
				Icon.sprite = IconManager.Instance.DefaultSprite;
			}

		});
	}
	
	void PicTaken(Texture2D result)
	{
		if (result != null) {
			Texture2D mintedImage = result;
			
			// Scales to 128 pixels wide and keeps the aspect ratio, e.g. 640x480 becomes 128x96.
			float ratio = (float)mintedImage.height / (float)mintedImage.width;
			
			TextureScale.Bilinear(mintedImage, 128, Mathf.RoundToInt(128 * ratio));
			
			MyFood.Icon = new CloudFileReference("icon", mintedImage);
		}
	}

	public void ReportImage()
	{
		StringPopup popup = Toolbar.Instance.PushStringPopup("Why are you reporting this image?");
		popup.OnClosedCallback = ReportMessage;
	}

	void ReportMessage(string message)
	{
		ReportedImage img = new ReportedImage();
		// Tags the report with the food's name and ID and attaches its current icon.
		img.ExtraNote = MyFood.DisplayName + " [" + MyFood.ID + "]";
		img.Image = MyFood.Icon;
		img.UserNote = message;
		img.Register(ReportRegistered);
	}

	void ReportRegistered(SyncObject appObj, bool failed)
	{
		// The failure text replaces the thank-you text only when registration failed.
		string message = "Thank you for the report, we will investigate immediately.";
		if (failed)
		{
			message = "Something went wrong submitting your report, please try again or contact support.";
		}
		Toolbar.Instance.ShowMessage(message, "OK", string.Empty);
	}
}
