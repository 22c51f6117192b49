using UnityEngine;
using System;

public class BrandedFood : BaseFood, IComparable<BrandedFood> 
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public BrandedFood() : base()
	{
		// Self-assignment registers the keys, as in the base constructor.
		Verified = Verified;
		Disputed = Disputed;
		Category = "custom";
	}

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="f">The food to create as branded.</param>
	public BrandedFood(CustomFood f) : base()
	{
		Verified = Verified;
		Disputed = Disputed;
		
		Category = f.Category;
		DisplayName = f.DisplayName;
		Calories = f.Calories;
		Carbs = f.Carbs;
		Fat = f.Fat;
		Protein = f.Protein;
		Fiber = f.Fiber;
		ServingSizeWeight = f.ServingSizeWeight;
		ServingSizeLabelWeight = f.ServingSizeLabelWeight;
		Category = f.Category;
		Icon = f.Icon;

		//Custom food converted to branded food uses UPC as ID.
		UniqueID = f.UPC;
	}

	/// <summary>
	/// Gets the name of the server class.
	/// </summary>
	/// <value>The name of the server class.</value>
	public override string ServerClassName
	{
		get
		{
			return "BrandedFood";
		}
	}
	
	/// <summary>
	/// Gets or sets verified status.
	/// </summary>
	/// <value>The verified.</value>
	public int Verified
	{
		get
		{
			return (int)Get("Verified", 0);
		}
		set
		{
			Set("Verified", value);
		}
	}

	/// <summary>
	/// Gets or sets disputed status.
	/// </summary>
	/// <value>The disputed.</value>
	public int Disputed
	{
		get
		{
			return (int)Get("Disputed", 0);
		}
		set
		{
			Set("Disputed", value);
		}
	}

	/// <summary>
	/// All branded foods are visible.
	/// </summary>
	/// <value><c>true</c> if is deleted; otherwise, <c>false</c>.</value>
	public override bool IsDeleted
	{
		get
		{
			// Always false, and the setter discards the value, so branded foods never show as
			// deleted.
			return false;
		}
		set
		{
			//Not settable!!
		}
	}

	/// <summary>
	/// Gets a food's visual fingerprint.
	/// </summary>
	/// <value>The fingerprint.</value>
	public string Fingerprint
	{
		get
		{
			// Joins the nutrient values with no separators, so different values can produce the
			// same string.
			string hash = Calories.ToString() + Carbs.ToString("####.0") + Fat.ToString("####.0") + Protein.ToString("####.0") + Fiber.ToString("####.0");
			return hash;
		}
	}

	/// <summary>
	/// Support comparing branded foods by name.
	/// </summary>
	public int CompareTo(BrandedFood other)
	{
		return this.DisplayName.CompareTo(other.DisplayName);
	}

	/// <summary>
	/// Is this a food pending review?
	/// </summary>
	public bool IsNewFood { get; set; }
}
