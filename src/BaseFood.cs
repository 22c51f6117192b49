using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// A base food that defines common functionality to
/// all food items.
/// </summary>
public class BaseFood : SaveableSyncObject, IComparable<BaseFood>, IComparer
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public BaseFood()
	{
		//All custom foods are public.
		PublicRead = true;
		// Each property is assigned to itself so its key is present in the stored data and
		// uploaded on the first save.
		PublicWrite = true;

		//Register server variables so they are uploaded on save!
		UniqueID = UniqueID;
		DisplayName = DisplayName;
		Calories = Calories;
		Fat = Fat;
		Carbs = Carbs;
		Fiber = Fiber;
		SugarAlcohol = SugarAlcohol;
		ServingSizeWeight = ServingSizeWeight;
		ServingSizeVolume = ServingSizeVolume;
		ServingSizeLabelVolume = ServingSizeLabelVolume;
		ServingSizeLabelWeight = ServingSizeLabelWeight;
		Category = Category;
		Icon = Icon;
		IconName = IconName;
	}

	/// <summary>
	/// Fired when the food is updated from the server.
	/// </summary>
	public event EventHandler OnUpdated;

	/// <summary>
	/// Fired when the food is removed from the database.
	/// </summary>
	public event EventHandler OnRemoved;

	/// <summary>
	/// Gets or sets the identifier.
	/// </summary>
	/// <value>The identifier.</value>
	public string ID
	{
		get
		{
			return UniqueID;
		}
		set
		{
			UniqueID = value;
		}
	}

	/// <summary>
	/// Gets or sets the name to be displayed.
	/// </summary>
	/// <value>The name of the display.</value>
	public virtual string DisplayName
	{
		get
		{
			return (string)Get("DisplayName", string.Empty);
		}
		set
		{
			Set("DisplayName", value);
		}
	}

	/// <summary>
	/// Gets or sets the calories.
	/// </summary>
	/// <value>The calories.</value>
	public virtual int Calories
	{
		get
		{
			// Direct cast; an integer value stored as another numeric type would throw an
			// InvalidCastException.
			var cals = (int)Get("Calories", 0);

			return cals;
		}
		set
		{
			Set("Calories", value);
		}
	}

	/// <summary>
	/// Gets or sets the fat.
	/// </summary>
	/// <value>The fat.</value>
	public virtual float Fat
	{
		get
		{
			//Reading from server will convert floats to double!
			object rawValue = Get("Fat", 0.0f);
			// Parsing the text handles both float and double values; an unparsable string throws.
			return float.Parse(rawValue.ToString());
		}
		set
		{
			Set("Fat", value);
		}
	}

	/// <summary>
	/// Gets or sets the carbs.
	/// </summary>
	/// <value>The carbs.</value>
	public virtual float Carbs
	{
		get
		{
			//Reading from server will convert floats to double!
			object rawValue = Get("Carbs", 0.0f);
			return float.Parse(rawValue.ToString());
		}
		set
		{
			Set("Carbs", value);
		}
	}

	/// <summary>
	/// Gets the net carbs (carbs - fiber - sugar alcohol).
	/// </summary>
	/// <value>The net carbs.</value>
	public float NetCarbs
	{
		get
		{
			// Clamped at zero, so 5 g carbs with 8 g fiber gives 0 rather than -3.
			return Mathf.Max(0f, Carbs - Fiber - SugarAlcohol);
		}
	}

	/// <summary>
	/// Gets or sets the protein.
	/// </summary>
	/// <value>The protein.</value>
	public virtual float Protein
	{
		get
		{
			//Reading from server will convert floats to double!
			object rawValue = Get("Protein", 0.0f);
			return float.Parse(rawValue.ToString());
		}
		set
		{
			Set("Protein", value);
		}
	}

	/// <summary>
	/// Gets or sets the fiber.
	/// </summary>
	/// <value>The fiber.</value>
	public virtual float Fiber
	{
		get
		{
			object rawValue = Get("Fiber", 0.0f);
			// Fiber and sugar alcohol may be stored as empty strings; these read as 0.
			if(rawValue.ToString() == string.Empty)
			{
				return 0;
			}
			return float.Parse(rawValue.ToString());
		}
		set
		{
			Set("Fiber", value);
		}
	}

	/// <summary>
	/// Gets or sets sugar alcohol.
	/// </summary>
	/// <value>The sugar alcohol.</value>
	public virtual float SugarAlcohol
	{
		get
		{
			object rawValue = Get("SugarAlcohol", 0.0f);
			if(rawValue.ToString() == string.Empty)
			{
				return 0;
			}
			return float.Parse(rawValue.ToString());
		}
		set
		{
			Set("SugarAlcohol", value);
		}
	}

	/// <summary>
	/// Gets or sets the size of the serving.
	/// </summary>
	/// <value>The size of the serving.</value>
	public virtual float ServingSizeWeight
	{
		get
		{
			float value = 1;
			object objValue = Get("ServingSizeWeight", 1.0f);
			if(!float.TryParse(objValue.ToString(), out value))
			{
				value = 1;
			}

			// Missing, unparsable or zero values all become 1, so callers never see a zero serving
			// weight.
			if(value == 0)
			{
				value = 1;
			}

			return value;
		}
		set
		{
			Set("ServingSizeWeight", value);
		}
	}

	/// <summary>
	/// Gets or sets the serving size by volume.
	/// </summary>
	/// <value>The size of the serving.</value>
	public virtual float ServingSizeVolume
	{
		get
		{
			float value = 1;
			object objValue = Get("ServingSizeVolume", 1.0f);
			if(!float.TryParse(objValue.ToString(), out value))
			{
				value = 1;
			}

			if(value == 0)
			{
				value = 1;
			}

			return value;
		}
		set
		{
			Set("ServingSizeVolume", value);
		}
	}

	/// <summary>
	/// Gets or sets the serving size label. (ex. grams, lbs)
	/// </summary>
	/// <value>The serving size label.</value>
	public virtual string ServingSizeLabelWeight
	{
		get
		{
			return (string)Get("ServingSizeLabelWeight", string.Empty);
		}
		set
		{
			Set("ServingSizeLabelWeight", value);
		}
	}

	/// <summary>
	/// Gets or sets the serving size label by volume.
	/// </summary>
	/// <value>The serving size label.</value>
	public virtual string ServingSizeLabelVolume
	{
		get
		{
			return (string)Get("ServingSizeLabelVolume", string.Empty);
		}
		set
		{
			Set("ServingSizeLabelVolume", value);
		}
	}

	/// <summary>
	/// Gets or sets the food's category (ex. beef)
	/// </summary>
	/// <value>The category.</value>
	public string Category
	{
		get
		{
			string category = (string)Get("Category", string.Empty);
			// The stored value "Meat" is read back as "Protein"; the stored data is left
			// unchanged.
			if(category == "Meat")
			{
				category = "Protein";
			}
			return category;
		}
		set
		{
			Set("Category", value);
		}
	}

	/// <summary>
	/// Gets or sets the food's icon.
	/// </summary>
	/// <value>The icon image.</value>
	public virtual CloudFileReference Icon
	{
		get
		{
			return (CloudFileReference)Get("Icon", new CloudFileReference());
		}
		set
		{
			Set("Icon", value);
		}
	}

	/// <summary>
	/// Gets or sets the icon's name.
	/// </summary>
	/// <value>The name of the icon.</value>
	public virtual string IconName
	{
		get
		{
			return (string)Get("IconName", string.Empty);
		}
		set
		{
			Set("IconName", value);
		}
	}

	/// <summary>
	/// Gets the icon image.
	/// </summary>
	/// <value>The icon image.</value>
	Texture2D IconImage
	{
		get
		{
			if(Icon == null)
			{
				return null;
			}

			// A file known only by its URL starts an icon load as a side effect of reading this
			// property.
			if(Icon.Status == CloudFileReference.FileStatus.ServerOnly && !string.IsNullOrEmpty(Icon.URL))
			{
				IconManager.Instance.LoadSprite(UniqueID, Icon);
			}

			if(Icon.AsTexture != null)
			{
				return Icon.AsTexture;
			}
			return null;
		}
	}

	/// <summary>
	/// Gets the icon sprite.
	/// </summary>
	/// <value>The icon sprite.</value>
	public virtual Sprite IconSprite
	{
		get
		{
			Sprite output = new Sprite();
			// Icons loaded under the lower-cased ID are checked before the raw texture.
			if(IconManager.Instance.GetSpriteByName(ID.ToLower(), out output))
			{
				return output;
			}

			Texture2D image = IconImage;

			if(image == null)
			{
				return IconManager.Instance.DefaultSprite;
			}
			return Sprite.Create(image, new Rect(0,0,image.width,image.height), new Vector2(0.5f,0.5f));
		}
	}

	/// <summary>
	/// Load the specified rawData.
	/// </summary>
	/// <param name="rawData">Raw data.</param>
	public override void Load(string rawData)
	{
		base.Load(rawData);

		// Starts the icon load after every load so the sprite can be found by ID.
		IconManager.Instance.LoadSprite(ID.ToLower(), Icon);
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="BaseFood"/> is deleted.
	/// </summary>
	/// <value><c>true</c> if is deleted; otherwise, <c>false</c>.</value>
	public virtual bool IsDeleted
	{
		get
		{
			return (bool)Get("IsDeleted", false);
		}
		set
		{
			Set("IsDeleted", value);
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="BaseFood"/> is keto.
	/// </summary>
	/// <value><c>true</c> if keto; otherwise, <c>false</c>.</value>
	public bool Keto
	{
		get
		{
			return (bool)Get("Keto", true);
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="BaseFood"/> is paleo.
	/// </summary>
	/// <value><c>true</c> if paleo; otherwise, <c>false</c>.</value>
	public bool Paleo
	{
		get
		{
			return (bool)Get("Paleo", true);
		}
	}

	string GetConvertedString(float multiplier)
	{
		//Tweak for metric.
		string huh = string.Empty;
		if(ServingSizeLabelWeight.ToLower() == "oz")
		{ 
			// Converts to grams: 2 oz comes to round(56.699) = 57, shown as " (57g)". Cups use 225
			// g, tbsp 14.0625 g and tsp 5 g. Other labels add nothing.
			huh = " (" + Mathf.RoundToInt(ServingSizeWeight * multiplier * 28.3495f).ToString("#####") + "g)";
		}
		else if(ServingSizeLabelWeight.ToLower() == "cup" || ServingSizeLabelWeight.ToLower() == "cups")
		{ 
			huh = " (" + Mathf.RoundToInt(ServingSizeWeight * multiplier * 225).ToString("#####") + "g)";
		}
		else if(ServingSizeLabelWeight.ToLower() == "tbsp")
		{ 
			huh = " (" + Mathf.RoundToInt(ServingSizeWeight * multiplier * 14.0625f).ToString("#####") + "g)";
		}
		else if(ServingSizeLabelWeight.ToLower() == "tsp")
		{
			huh = " (" + Mathf.RoundToInt(ServingSizeWeight * multiplier * 5f).ToString("#####") + "g)";
		}

		return huh;
	}

	/// <summary>
	/// Converts a food used through a portion into a readable string.
	/// </summary>
	/// <returns>The portion string.</returns>
	public string GetPortionString(float portion)
	{
		string huh = GetConvertedString(portion);

		//Base string.
		return (ServingSizeWeight * portion).ToString("#####.0#") + " " + ServingSizeLabelWeight + huh;
	}

	/// <summary>
	/// Compares two objects with the same food.
	/// </summary>
	/// <returns>The to.</returns>
	/// <param name="other">Other.</param>
	public int CompareTo(BaseFood other)
	{
		// Adding the ID to the name gives a distinct order for foods that share a name.
		return (DisplayName + UniqueID).CompareTo(other.DisplayName + other.UniqueID);
	}

	/// <summary>
	/// Compares two objects with the same food.
	/// </summary>
	/// <returns>The to.</returns>
	/// <param name="x">The left hand side.</param>
	/// <param name="y">The right hand side.</param>
	public int Compare(object x, object y)
	{
		if(!(x is BaseFood) || !(y is BaseFood))
		{
			// Anything that is not a BaseFood counts as equal.
			return 0;
		}

		return (x as BaseFood).CompareTo(y as BaseFood);
	}

	/// <summary>
	/// Refresh this instance from updated data on the server.
	/// </summary>
	public override void RefreshDataFromServer(Server.NetworkCallback callback)
	{
		UniqueID = UniqueID;
		
		base.RefreshDataFromServer(callback);

		//Notify.
		if (OnUpdated != null)
		{
			OnUpdated(this, System.EventArgs.Empty);
		}
	}

	/// <summary>
	/// Notified of registration completion.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="failed">If set to <c>true</c> failed.</param>
	public override void NotifyRegistrationComplete(SyncObject obj, bool failed)
	{
		UniqueID = UniqueID;
		
		base.NotifyRegistrationComplete (obj, failed);
		
		//See if icon is ready asynchronously then fire update. This is a more rare
		//case but we need to cover it.
		if (Icon != null && Icon.Status == CloudFileReference.FileStatus.ServerOnly)
		{
			Icon.OnFileReady += (object sender, System.EventArgs e) => 
			{
				if (OnUpdated != null)
				{
					OnUpdated(this, System.EventArgs.Empty);
				}
			};
			IconManager.Instance.LoadSprite(ID.ToLower(), Icon);
		}

		//Notify that we were updated regardless.
		if (OnUpdated != null)
		{
			OnUpdated(this, System.EventArgs.Empty);
		}
	}

	/// <summary>
	/// Removed from database.
	/// </summary>
	public void Removed()
	{
		//Notify.
		if (OnRemoved != null)
		{
			OnRemoved(this, System.EventArgs.Empty);
		}
	}
}
