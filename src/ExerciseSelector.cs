using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using Parse;

/// <summary>
/// Class for the selectors used in the "Exercises" tab of workout editor.
/// </summary>
public class ExerciseSelector : MonoBehaviour
{
	/// <summary>
	/// The blue box.
	/// </summary>
	public Sprite BlueBox;

	/// <summary>
	/// The gold box.
	/// </summary>
	public Sprite GoldBox;

	/// <summary>
	/// The icon.
	/// </summary>
	public Image Icon;

	/// <summary>
	/// The exercise box.
	/// </summary>
	public Image ExerciseBox;

	/// <summary>
	/// The has exercise.
	/// </summary>
	public Image HasExercise;

	/// <summary>
	/// The text.
	/// </summary>
	public Text Text;

	private bool m_isHeld;

	/// <summary>
	/// Gets a value indicating whether this <see cref="ExerciseSelector"/> is selected.
	/// </summary>
	/// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
	public bool Selected { get; private set; }

	/// <summary>
	/// Gets the base exercise this selector references.
	/// </summary>
	/// <value>My exercise.</value>
	public BaseExercise MyExercise { get; private set; }

	public WorkoutBlueprint MyWorkout { get; set; }

	/// <summary>
	/// Sets the exercise for this selector.
	/// </summary>
	/// <param name="s">The base exercise to set this selector to.</param>
	public void SetExercise(BaseExercise s)
	{
		MyExercise = s;

		Icon.sprite = s.Sprite;
		Text.text = s.DisplayName;
	}

	/// <summary>
	/// Refresh the sprite image of this instance.
	/// </summary>
	public void Refresh()
	{
		if (Selected)
		{
			ExerciseBox.sprite = GoldBox;
		}
		else
		{
			ExerciseBox.sprite = BlueBox;
		}

		if (MyWorkout != null)
		{
			// Shows the marker only when the workout already contains this base exercise.
			HasExercise.enabled = MyWorkout.GetExerciseBase(MyExercise);
		}
	}

	/// <summary>
	/// Tapse the exercise.
	/// </summary>
	public void TapExercise()
	{
		Selected = !Selected;
		Refresh();
	}

	/// <summary>
	/// Press and release drive a hold: a release within 0.5 seconds counts as a tap, and a longer
	/// hold shows the description instead.
	/// </summary>
	public void DisplayDescription() 
	{
		StartCoroutine(HoldingForDescription());
	}

	public void VoidDescription()
	{
		// Stopping the coroutine before the half second passes leaves m_isHeld true, so the
		// release toggles the selection.
		StopAllCoroutines();

		if (m_isHeld)
		{
			TapExercise();
			m_isHeld = false;
		}
	}

	private IEnumerator HoldingForDescription()
	{
		m_isHeld = true;

		yield return new WaitForSeconds(.5f);

		WorkoutToolbar.Instance.ShowExerciseDescription(MyExercise);

		// The flag is cleared after the description is shown, so releasing later does not also
		// toggle the selection.
		m_isHeld = false;
	}
}
