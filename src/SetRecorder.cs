/*
 * Records one value for an ExerciseButton: either a set's rep count or a cardio metric chosen by
 * the Distance, Minutes and Intensity flags. Setting DisplayCount writes the value into the
 * parent's exercise instance and recolours the label against the matching goal. Tap fills a "?"
 * label with the goal, opens a numeric popup, or steps the count down. Update enables a set's
 * button only once the sets before it have reps.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetRecorder : MonoBehaviour {
	public Text CountLabel;

	public bool Distance;
	public bool Minutes;
	public bool Intensity;

    public string PopupMessage = "Number of Minutes?";
    public float PopupIncrement = 1f;

    Button m_button;
	float m_count;

	public float Goal {
		get {
			// Parent is found lazily here, because Goal can be read before Update has run.
			if (Parent == null) {
				Parent = GetComponentInParent<ExerciseButton>();
			}

			// The flags are checked in the order Distance, Intensity, Minutes, and with none set
			// the goal is the rep goal.
			if (Distance) {
				return Parent.GoalDistance;
			}
			else if (Intensity) {
				return Parent.GoalIntensity;
			}
			else if (Minutes) {
				return Parent.GoalMinutes;
			}
			else {
				return Parent.GoalReps;
			}
		}
	}

	public bool GoalMet {
		get {
			return DisplayCount >= Goal;
		}
	}

	public ExerciseButton Parent {
		get;
		set;
	}

    private WorkoutGrid m_WorkoutGrid {
        get;
        set;
    }

	public float DisplayCount {
		get {
			return m_count;
		}
		set {
			// The setter needs a parent whose MyInstance is not null.
			if (Parent == null) {
				Parent = GetComponentInParent<ExerciseButton>();
			}

			m_count = value;
			CountLabel.text = value.ToString();

			if(Parent.MyInstance.IsCardio) {
				// For cardio, a recorder flagged neither Minutes nor Distance writes Intensity.
				if (Minutes) {
					Parent.MyInstance.Time = value;
				}
				else if (Distance) {
					Parent.MyInstance.Distance = value;
				}
				else {
					Parent.MyInstance.Intensity = value;
				}
			}
			else {
				// Sets grows to cover this index, e.g. SetNumber 2 makes Sets at least 3.
				Parent.MyInstance.Sets = Mathf.Max(Parent.MyInstance.Sets, SetNumber + 1);
				Parent.MyInstance.Weight = Parent.GoalWeight;

				if (Parent.MyInstance.Reps.Length > SetNumber) {
					Parent.MyInstance.Reps[SetNumber] = DisplayCount.ToString();
				}
				else {
					System.Collections.Generic.List<string> tempReps = new System.Collections.Generic.List<string>();
					foreach (string s in Parent.MyInstance.Reps) {
						tempReps.Add(s);
					}
					tempReps.Add(DisplayCount.ToString());
					Parent.MyInstance.Reps = tempReps.ToArray();
				}
			}




			
			// The label background turns blue at or above the goal and red below it.
			if (DisplayCount >= Goal) {
				float r = 54 / 255f;
				float g = 177 / 255f;
				float b = 238 / 255f;
				CountLabel.GetComponentInParent<Image>().color = new Color(r, g, b);
			}
			else {
				float r = 239 / 255f;
				float g = 76 / 255f;
				float b = 105 / 255f;
				CountLabel.GetComponentInParent<Image>().color = new Color(r, g, b);
			}
		}
	}

	public int SetNumber {
		get;
		set;
	}

	void Start() {
		m_button = GetComponent<Button>();
        m_WorkoutGrid = GetComponentInParent<WorkoutGrid>();

    }

	public void Tap() {
		if (CountLabel.text == "?") {
			DisplayCount = Goal;
		}
		else {
			if (Parent.MyInstance == null) {
				return;
			}

			// Cardio always opens the popup, and so does a rep count below Goal - 1. Otherwise a
			// tap decrements, e.g. goal 10 takes count 9 to 8, and a count below zero wraps to
			// twice the goal.
			if (Parent.MyInstance.IsCardio || DisplayCount < Goal - 1) {
				NumericPopup myNumericPopup = WorkoutToolbar.Instance.PushNumericPopup();
                myNumericPopup.Message = PopupMessage;
				myNumericPopup.OnClosedCallbackFloat = ValSet;
                myNumericPopup.Min = 0;
                myNumericPopup.Max = 999;
				myNumericPopup.StartingValue = DisplayCount;
                myNumericPopup.IncrementAmount = PopupIncrement;
            }
			else {
				DisplayCount--;
				if(DisplayCount < 0) {
					DisplayCount = Goal * 2;
				}

			}
		}

		Parent.MyInstance.Dirty = true;
        m_WorkoutGrid.CheckAllExercisesComplete();
	}

	void ValSet(float val) {
		// The value is rounded to one decimal by formatting and parsing again, e.g. 2.46 becomes
		// 2.5.
		DisplayCount = float.Parse(val.ToString("#0.#"));
		Parent.MyInstance.Dirty = true;
	}

	void Update() {

		if(Parent == null) {
			Parent = GetComponentInParent<ExerciseButton>();
		}

		if (m_button == null || Parent.MyInstance == null) {
			return;
		}

		if (!Parent.MyInstance.IsCardio) {
			// A set's button is enabled only when Reps has at least SetNumber entries, so set 0 is
			// always enabled and set 2 needs two recorded sets.
			m_button.interactable = SetNumber <= Parent.MyInstance.Reps.Length;
		}
	}
}
