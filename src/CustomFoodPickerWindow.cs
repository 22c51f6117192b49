using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI window for picking between different kinds of custom foods.
/// </summary>
public class CustomFoodPickerWindow : UIState
{
	/// <summary>
	/// UI button that takes user to the custom food window.
	/// </summary>
	public Button CustomFoodButton;

	/// <summary>
	/// Kept empty; the button is wired up in the scene.
	/// </summary>
	void Start()
	{
	}
}
