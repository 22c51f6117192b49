/*
 * Forwards taps to the WorkoutChangeEditor passed to Setup, which adds an exercise; taps before
 * Setup do nothing.
 */
using UnityEngine;

public class WorkoutAdder : MonoBehaviour 
{
	public void Setup ( WorkoutChangeEditor editor)
	{
		m_editor = editor;
	}

	private WorkoutChangeEditor m_editor;
	public void Tapped()
	{
		if(m_editor != null)
		{
			m_editor.AddExercise();
		}
	}
}
