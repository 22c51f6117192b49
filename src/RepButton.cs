/*
 * A rep-count button in an edit-exercise popup; tapping opens a 0 to 999 numeric popup and reports
 * the new count to the parent popup by set index.
 */
using UnityEngine;
using UnityEngine.UI;

public class RepButton : MonoBehaviour {
	public Text RepText;

	EditExerciseInstancePopup PopupParent;

	int RepNumber;
	int RepAmount;


	public void ButtonSetup(int repAmount_, int repNum_) {
		this.RepNumber = repNum_;
		this.RepAmount = repAmount_;
		RepText.text = repAmount_.ToString();

		// ButtonSetup must run before a tap, because the callback uses the parent found here.
		PopupParent = GetComponentInParent<EditExerciseInstancePopup>();
	}

	public void ActiveNumericPopup() {
		NumericPopup myNumericPopup =  WorkoutToolbar.Instance.PushNumericPopup("Number of Reps", PopupCallback);
		myNumericPopup.StartingValue = RepAmount;

        myNumericPopup.Max = 999;
        myNumericPopup.Min = 0;
	}

	void PopupCallback(int newRepAmount_) {
		PopupParent.ChangeIndividualRep(RepNumber, newRepAmount_);
	}
}
