/*
 * Tints the attached Image with the running app's color, chosen by Application.productName from
 * the colors set on the master instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppColorChanger : MonoBehaviour
{
	/// <summary>
	/// Any instance with this set becomes Master in Awake, replacing one that took the slot only
	/// because it was empty.
	/// </summary>
	public bool IsMaster = false;
	public Color KetoColor = Color.red;
	public Color PaleoColor = Color.green;
	public Color MacrosColor = Color.yellow;
	public Color WorkoutColor = new Color( 0.867f, 0.328f, 0 );

	public static AppColorChanger Master { get; private set; }

	public Color AppColor
	{
		get
		{
			switch( Application.productName )
			{
			case "Keto":
				return KetoColor;

			case "Paleo":
				return PaleoColor;

			case "Macros":
				return MacrosColor;

			case "Workout":
				return WorkoutColor;
			}

			// Unknown product names get magenta.
			return Color.magenta;
		}
	}

	void Awake()
	{
		if ( IsMaster || Master == null )
		{
			Master = this;
		}
	}

	void Start()
	{
		CheckColors();
	}
	
	void CheckColors()
	{
		if ( Master == null )
		{
			// Retries every 0.1 seconds until some instance has become Master.
			Invoke( "CheckColors", 0.1f );
			return;
		}

		Image image = GetComponent<Image>();
		if ( image )
		{
			image.color = Master.AppColor;
		}
	}

}
