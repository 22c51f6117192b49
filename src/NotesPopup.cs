using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Edits free-text notes: those of the viewed exercise log when pushed by the WorkoutToolbar,
/// otherwise those of the current day log.
/// </summary>
public class NotesPopup : UIState
{
	public InputField NotesField;

	ExerciseLog m_exerciseLog;

	void Start()
	{
		WorkoutToolbar workout = Manager as WorkoutToolbar;
		if (workout != null)
		{
			m_exerciseLog = ExerciseLogManager.Instance.GetExerciseLog(workout.GetSelectedExLogID());
			NotesField.text = m_exerciseLog.Notes;
		}
		else
		{
			NotesField.text = LocalUser.Instance.CurrentLog.Notes;
		}
	}

	/// <summary>
	/// Stores the text and marks the log dirty so it is saved to disk and synced.
	/// </summary>
	public void Save()
	{
		if (m_exerciseLog != null)
		{
			m_exerciseLog.Notes = NotesField.text;
			m_exerciseLog.Dirty = true;
		}
		else
		{
			// The DayLog setter marks the log dirty itself.
			LocalUser.Instance.CurrentLog.Notes = NotesField.text;
		}
		PopFromStack();
	}
}
