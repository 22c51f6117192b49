using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI entry for a single custom food.
/// </summary>
public class CustomFoodEntry : MonoBehaviour
{
	/// <summary>
	/// Gets or sets the custom food.
	/// </summary>
	/// <value>The custom food.</value>
	public BaseFood MyFood { get; set; }

	/// <summary>
	/// UI entry's icon image.
	/// </summary>
	[Tooltip("The food's icon.")]

	public Image Icon;

	/// <summary>
	/// UI entry's name text.
	/// </summary>
	[Tooltip("The food's name.")]
	public Text FoodNameText;

	/// <summary>
	/// UI entry's calories text.
	/// </summary>
	[Tooltip("The food's calories.")]
	public Text CalorieText;
	
	/// <summary>
	/// UI entry's carb text.
	/// </summary>
	[Tooltip("The food's carbs.")]
	public Text CarbText;
	
	/// <summary>
	/// UI entry's fat text.
	/// </summary>
	[Tooltip("The food's fat.")]
	public Text FatText;
	
	/// <summary>
	/// UI entry's protein text.
	/// </summary>
	[Tooltip("The food's protein.")]
	public Text ProteinText;

	/// <summary>
	/// Fields are read here rather than in Awake so the spawner can assign MyFood right after
	/// Instantiate and before the first frame.
	/// </summary>
	void Start()
	{
		//Nothing to show if food is null.
		if(MyFood == null)
		{
			return;
		}

		//Set icon and UI elements.
		SetIcon();
		FoodNameText.text = MyFood.DisplayName;
		// An empty stored name would leave a blank tile, so a placeholder is shown instead.
		if(MyFood.DisplayName == string.Empty)
		{
			FoodNameText.text = "Missing Name";
		}
		// Calories are an int and print as a whole number; the macros use "###0.#", so 12.25 shows
		// as "12.3 g" and 0 shows as "0 g".
		CalorieText.text = MyFood.Calories.ToString();
		CarbText.text = MyFood.NetCarbs.ToString("###0.#") + " g";
		FatText.text = MyFood.Fat.ToString("###0.#") + " g";
		ProteinText.text = MyFood.Protein.ToString("###0.#") + " g";
	}

	/// <summary>
	/// Sets the food's icon.
	/// </summary>
	private void SetIcon()
	{
		// A named built-in icon takes priority over any uploaded icon file.
		if(MyFood.IconName != string.Empty)
		{
			Sprite sprite = new Sprite(); 
			if(IconManager.Instance.GetSpriteByName(MyFood.IconName, out sprite))
			{
				Icon.sprite = sprite;
			}
			else
			{
				Icon.sprite = IconManager.Instance.DefaultSprite;
			}
		}
		else if(MyFood.IconSprite == null)
		{
			// Reached when no icon name is set and IconSprite came back null.
			Debug.LogError("Default icon for " + MyFood.DisplayName + ". Status = " + (MyFood.Icon == null ? "None" : MyFood.Icon.Status.ToString()));
			
			//Wait for icon to load before rendering.
			if(MyFood.Icon != null && MyFood.Icon.Status == CloudFileReference.FileStatus.ServerOnly)
			{
				// The sprite is assigned again once the file arrives, because the value set below
				// is only what was available at this point.
				MyFood.Icon.OnFileReady += (object sender, System.EventArgs e) => {Icon.sprite = MyFood.IconSprite;};
				MyFood.Icon.Request();
			}

			if(MyFood.Icon == null)
			{
				Icon.sprite = IconManager.Instance.DefaultSprite;
			}
			else
			{
				Icon.sprite = MyFood.IconSprite;
			}
		}
		else
		{
			Icon.sprite = MyFood.IconSprite;
		}
	}

	/// <summary>
	/// Fired when the entry is clicked.
	/// </summary>
	public void Clicked()
	{
		// Meals derive from BaseFood, so the subtype check has to come before the plain food path.
		if(MyFood as Meal != null)
		{
			MealCreatorWindow window = Toolbar.Instance.PushMealCreator();
			window.LoadMeal(MyFood as Meal);
		}
		else
		{
			//Let the custom food window edit the food.
			CustomFoodWindow window = GameObject.FindObjectOfType<CustomFoodWindow>();
			window.EditFood(MyFood);
		}
	}

	//Fired if user decides to delete a food.
	public void DeleteFood()
	{
		// The food is flagged rather than removed so the deletion can be synced; RefreshUI skips
		// foods with IsDeleted set.
		MyFood.IsDeleted = true;
		MyFood.Dirty = true;
		MyFood.Removed();
		
		//destroy gameobject and refresh UI.
		Destroy(this.gameObject);
		// Destroy is deferred to the end of the frame, so this entry still exists while the
		// refresh runs.
		GameObject.FindObjectOfType<CustomFoodWindow>().RefreshUI();
	}
}
