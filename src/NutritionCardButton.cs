/*
 * Passes a tap to the nearest parent VerifyNutritionWindow by calling its AcceptCard with this
 * card; it does nothing if there is no such window.
 */
using UnityEngine;
using UnityEngine.UI;

public class NutritionCardButton : MonoBehaviour {
	public void Tapped()
	{
		VerifyNutritionWindow nutritionWindow = GetComponentInParent<VerifyNutritionWindow>();
		
		if (nutritionWindow) {
			nutritionWindow.AcceptCard(this);
		}
	}
}
