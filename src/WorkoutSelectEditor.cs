/*
 * Lists the database's workouts as name-sorted buttons inside Grid, while the grid's first child
 * and a cached add-workout button are kept. The add button is moved to the end after each rebuild.
 * Each time the screen resumes it rebuilds the list through Refresh. Its add, create and start
 * actions hand control to the toolbar singleton, which opens the routine picker, a name popup, the
 * workout changer or the workout grid. Creating a second workout requires the pro flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class WorkoutSelectEditor : UIState
{
	public RectTransform Grid;
	public RectTransform NoWorkoutMessage;
	public WorkoutSelectionButton WorkoutPrefab;

	GameObject m_addWorkoutButton;
    WorkoutBlueprint m_activeWorkout;
    bool m_FirstWorkoutMessageShown;

	protected override void Awake()
	{
		base.Awake();

		// Refresh never touches child 0. Child 1, when present, is cached here as the add button
		// so Refresh can skip it and later move it to the end.
		if(Grid.childCount > 1)
		{
			m_addWorkoutButton = Grid.GetChild(1).gameObject;
		}
	}

    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();

        // A pending workout is applied once and then cleared, so a later resume does not apply it
        // again.
        if(m_activeWorkout!=null)
        {
            LocalUser.Instance.CurrentWorkout = m_activeWorkout;
            m_activeWorkout=null;
        }

		if(m_addWorkoutButton == null && Grid.childCount > 1)
		{
			m_addWorkoutButton = Grid.GetChild(1).gameObject;
		}

        Refresh();
    }
    
    protected override void OnSupression()
    {
        base.OnSupression();
    }

    public void Refresh()
    {
        NoWorkoutMessage.gameObject.SetActive(ExerciseDatabase.Instance.Workouts.Count < 1);
		// Walks backwards and stops at index 1, so child 0 and the cached add button survive. For
		// example, with children [first, A, B, add], only B and A are destroyed.
		for(int i = Grid.childCount - 1; i > 0; i--)
		{
			if(Grid.GetChild(i).gameObject != m_addWorkoutButton)
			{
				Destroy(Grid.GetChild(i).gameObject);
			}
		}
        bool hitNewWorkoutMessage = false;
        List<WorkoutBlueprint> workouts = new List<WorkoutBlueprint>();
        foreach (WorkoutBlueprint workout in ExerciseDatabase.Instance.Workouts)
        {
            workouts.Add(workout);
        }
        // Sorting a copy leaves the database list in its own order. String.Compare is
        // culture-aware and places a null name before any text.
        workouts.Sort((WorkoutBlueprint work1, WorkoutBlueprint work2) => { return String.Compare(work1.Name, work2.Name); });
        foreach (WorkoutBlueprint workout in workouts)
        {
			WorkoutSelectionButton button = Instantiate<WorkoutSelectionButton>(WorkoutPrefab);
            button.SetWorkout(workout);
			button.transform.SetParent(Grid);
			// Position and scale are reset after parenting so each button lays out at unit scale
			// in the grid.
			button.transform.localPosition = Vector3.zero;
			button.transform.localScale = Vector3.one;
			if(!m_FirstWorkoutMessageShown && ExerciseDatabase.Instance.Workouts.Count == 0)
			{
				hitNewWorkoutMessage = true;
				break;
			}
        }
		if(m_addWorkoutButton != null)
		{
			m_addWorkoutButton.transform.SetAsLastSibling();
		}

		if(hitNewWorkoutMessage && !m_FirstWorkoutMessageShown)
		{
			m_FirstWorkoutMessageShown =  true;
		}
	}

    public void AddRoutine()
    {
        WorkoutToolbar.Instance.PushRoutinePicker();
    }

    public void AddWorkout()
    {
		// A user without pro may create only a first workout. Once one exists, such a user gets
		// the upgrade message instead.
		if(LocalUser.Instance.HasPro || ExerciseDatabase.Instance.Workouts.Count < 1)
		{
	        AddCustomWorkout();
		}
		else
		{
	        WorkoutToolbar.Instance.ShowMessage("Sorry, multiple workouts are only available with Workout Pro. Check out Upgrade to access this and many other features!", "OK", String.Empty);
		}
    }

    public void AddCustomWorkout()
    {
        StringPopup popup = WorkoutToolbar.Instance.PushStringPopup("Workout Name");
        popup.OnClosedCallback = CreateWorkout;
    }

    public void CreateWorkout(string name)
    {
        WorkoutBlueprint workout = new WorkoutBlueprint();
        workout.Name = name;
        ExerciseDatabase.Instance.AddWorkout(workout);
        LocalUser.Instance.CurrentWorkout = workout;
        WorkoutToolbar.Instance.PushWorkoutChanger();
    }

    public void StartWorkout()
    {
        WorkoutToolbar.Instance.PushWorkoutGrid();
    }    
}
