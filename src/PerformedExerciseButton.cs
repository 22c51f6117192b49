/*
 * Renders one logged exercise instance as a button. UpdateDisplay picks a background sprite by
 * index and binds the icon to the instance's sprite. It then fills three info fields with either
 * cardio figures or a set, rep and weight summary. The other methods pass edit, description and
 * delete actions on to the workout toolbar or the enclosing logs window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PerformedExerciseButton : MonoBehaviour {
	public Image ButtonImage;
	public Image MyIcon;
	public Text TitleField;
    
    public Text InfoLeft;
    public Text InfoMiddle;
    public Text InfoRight;

    public List<Sprite>colorButtons = new List<Sprite>();
    

	public ExerciseInstance MyExercise;

	public void UpdateDisplay(int exNumber_) {        
        // exNumber_ indexes colorButtons directly, so it must lie between 0 and Count - 1.
        ButtonImage.sprite = colorButtons[exNumber_];
        if (ExerciseDatabase.Instance.GetBase(MyExercise.MyBaseExerciseID) != null) {
			MyIcon.sprite = MyExercise.Sprite;
			MyExercise.OnUpdated += delegate(object sender, System.EventArgs e) {
				// Unity's overloaded equality reports a destroyed component as null, so the
				// handler stops touching the icon once this button is gone.
				if (this != null) {
                    MyIcon.sprite = (sender as ExerciseInstance).Sprite;
					
				}
			};
		}

		TitleField.text = MyExercise.DisplayName;
        // These placeholders stay when a cardio entry has zero time and zero distance, or when a
        // non-cardio entry has no reps.
        InfoLeft.text = "---";
        InfoMiddle.text = "---";
        InfoRight.text = "---";

        if(MyExercise.Category == "Cardio") {
            // Either value above zero fills all three fields, e.g. Time 30 with Distance 0 shows
            // "0.0 Miles", "30.0 Minutes" and the intensity.
            if (float.Parse(MyExercise.Time.ToString()) > 0 || float.Parse(MyExercise.Distance.ToString()) > 0) {
                // Distance is passed to MilesToLocal as miles, and the unit suffix below follows
                // LocalUser.UsesMetric.
                float distInLocal = GoalWindow.MilesToLocal(float.Parse(MyExercise.Distance.ToString()));
                InfoLeft.text = distInLocal.ToString("####0.0");
                InfoMiddle.text = float.Parse(MyExercise.Time.ToString()).ToString("####0.0") + " Minutes";
                InfoRight.text = float.Parse(MyExercise.Intensity.ToString()).ToString("####0.0") + " Intensity";
                if (LocalUser.Instance.UsesMetric) {
                    InfoLeft.text += " KM";
                }
                else {
                    InfoLeft.text += " Miles";
                }
            }
        }else if (MyExercise.Reps.Length > 0) {
            string kglb = " Lbs";
            if (LocalUser.Instance.UsesMetric) {
                kglb = " KG";
            }
            string reps = string.Empty;
            // Only lists of one to four sets get the "Reps: " prefix; longer lists show bare
            // comma-separated counts.
            if (MyExercise.Reps.Length > 0 && MyExercise.Reps.Length < 5) {
                reps = "Reps: ";
            }
            // Each entry is compared with the first as a string, so {"10","10","10"} becomes "10
            // Reps each" with "3 Sets", while {"10","8"} stays "Reps: 10, 8".
            bool equal = true;
            for (int i = 0; i < MyExercise.Reps.Length; i++) {
                if (i != 0) {
                    reps += ", ";
                    if (MyExercise.Reps[0] != MyExercise.Reps[i]) {
                        equal = false;
                    }
                }
                reps += MyExercise.Reps[i];
            }
            if (equal) {
                reps = MyExercise.Reps[0] + " Reps each";
            }

            InfoLeft.text = MyExercise.Reps.Length.ToString() + " Sets";
            InfoMiddle.text = reps;
            // The unit is only a label; the weight is shown as stored.
            if (!MyExercise.UsesBodyWeight) {
                InfoRight.text = "Weight: " + MyExercise.Weight + kglb;
            }
            else {
                InfoRight.text = "Bodyweight";
            }

        }
	}

	public void EditMyExerciseInstance() {
        WorkoutToolbar.Instance.PushEditExerciseInstance(MyExercise);        
	}

    public void ShowDescription() {
        BaseExercise be = ExerciseDatabase.Instance.GetBase(MyExercise.MyBaseExerciseID);
        WorkoutToolbar.Instance.ShowExerciseDescription(be);
    }

    public void Delete() {
        ExerciseLogsWindow elw = GetComponentInParent<ExerciseLogsWindow>();
        // This button must sit under an ExerciseLogsWindow, and the window is refreshed right
        // after the delete so the removed entry disappears.
        elw.DeleteExerciseInstanceInLog(MyExercise.UniqueID);
        elw.Refresh();
    }
}
