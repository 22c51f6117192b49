using UnityEngine;
using System;

//A user's own food item, kept private to that user.
public class CustomFood : BaseFood, IComparable<CustomFood>
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public CustomFood() : base()
	{
		//Custom food is private and shouldn't be shown to others.
		PublicRead = false;
		PublicWrite = false;
		Category = "custom";
		UPC = UPC;

		//Hotfix for old version saved with an empty string for the ID.
		Set("ID", string.Empty);
	}
	
	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="f">The input food.</param>
	public CustomFood(BaseFood f) : base()
	{
		//Custom food is private and shouldn't be shown to others.
		PublicRead = false;
		PublicWrite = false;

		if(f == null)
		{
			// Stays a private, empty custom food when the source is null.
			Debug.LogException( new Exception("CustomFood created with a NULL base food!"));
			return;
		}
		
		Category = f.Category;
		// Self-assignment only registers the key; the source's UPC is not copied here.
		UPC = UPC;

		Set("ID", string.Empty);
		DisplayName = f.DisplayName;
		Calories = f.Calories;
		Carbs = f.Carbs;
		Fat = f.Fat;
		Protein = f.Protein;
		Fiber = f.Fiber;
		ServingSizeWeight = f.ServingSizeWeight;
		ServingSizeLabelWeight = f.ServingSizeLabelWeight;
		Category = f.Category;
		if(f.IconName != string.Empty)
		{
			IconName = f.IconName;
		}
		else if(f.IconSprite != null)
		{
			Icon = new CloudFileReference("icon", f.IconSprite.texture);
		}

		//Hotfix for old version saved with an empty string for the ID.
		Set("ID", string.Empty);

		if(f as BrandedFood != null)
		{
			// The barcode comes from the branded food's ID, which holds its UPC.
			UPC = f.ID;
		}
	}

	/// <summary>
	/// Gets the name of the server class.
	/// </summary>
	/// <value>The name of the server class.</value>
	public override string ServerClassName
	{
		get
		{
			return "CustomFood";
		}
	}

	/// <summary>
	/// The food's unique barcode.
	/// </summary>
	/// <value>The UPC.</value>
	public string UPC
	{
		get
		{
			return (string)Get("UPC", string.Empty);
		}
		set
		{
			Set("UPC", value);
		}
	}

	/// <summary>
	/// Delete this instance.
	/// </summary>
	public override void Delete()
	{
		// Logs instead of deleting; custom foods are removed through IsDeleted.
		Debug.LogException( new Exception("Trying to delete custom food. This is never allowed!") );
	}

	/// <summary>
	/// Gets the icon sprite.
	/// </summary>
	/// <value>The icon sprite.</value>
	public override Sprite IconSprite
	{
		//All the default food icons just a custom food that is named.
		get
		{
			Sprite output = new Sprite();
			// The named built-in icon is used first, then the base ID and texture lookup.
			if(IconName != string.Empty && IconManager.Instance.GetSpriteByName(IconName, out output))
			{
				return output;
			}
			
			return base.IconSprite;
		}
	}

	/// <summary>
	/// Support comparing custom food by name.
	/// </summary>
	public int CompareTo(CustomFood other)
	{
		return this.DisplayName.CompareTo(other.DisplayName);
	}
}
