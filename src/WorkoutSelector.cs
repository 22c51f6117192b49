/*
 * Rebuilds a grid of workout buttons, in database order, each time the screen resumes. The buttons
 * it made are remembered in m_workouts so only those are destroyed. After adding, the grid's first
 * child, cached as m_instructions, is pinned back to the top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class WorkoutSelector : UIState
{
    public RectTransform Grid;
    public WorkoutSelectionButton WorkoutPrefab;

    private List<WorkoutSelectionButton> m_workouts = new List<WorkoutSelectionButton>();
	private RectTransform m_instructions;

	protected override void Awake()
	{
		base.Awake();
		// Grid child 0 is cached before any buttons exist. Refresh moves it back to the first slot
		// after new buttons are appended.
		m_instructions = Grid.GetChild(0) as RectTransform;
	}

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();
        Refresh();
    }

    public void Refresh()
    {
        foreach (var workout in m_workouts)
        {
            Destroy(workout.gameObject);
        }
        m_workouts.Clear();

        List<WorkoutBlueprint> workouts = ExerciseDatabase.Instance.Workouts;


        foreach (var workout in workouts)
        {
            WorkoutSelectionButton button = Instantiate<WorkoutSelectionButton>(WorkoutPrefab);
            button.SetWorkout(workout);
            button.transform.SetParent(Grid);
            button.transform.localPosition = Vector3.zero;
            button.transform.localScale = Vector3.one;
            m_workouts.Add(button);
        }

        m_instructions.SetAsFirstSibling();
    }
}
