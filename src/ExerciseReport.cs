using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class ExerciseReport : MonoBehaviour {
	/// <summary>
	/// The image that displays an example of the exercise being performed.
	/// </summary>
	public Image ExerciseImage;

	/// <summary>
	/// The title name of the exercise.
	/// </summary>
	public Text TitleText;

	/// <summary>
	/// The date the exercise was first performed.
	/// </summary>
	public Text StartedExerciseDate;

	/// <summary>
	/// The date the exercise was last performed.
	/// </summary>
	public Text LastPerformedExerciseDate;

	/// <summary>
	/// The first title of the statistic graph (starting position).
	/// </summary>
	public Text StartPointTitle;

	/// <summary>
	/// The second title of the statistic graph (end position).
	/// </summary>
	public Text EndPointTitle;
	
	/// <summary>
	/// The number measuring the start point on the graph.
	/// </summary>
	public Text StartPointGraph;

	/// <summary>
	/// The number measuring the end point on the graph.
	/// </summary>
	public Text EndPointGraph;

	/// <summary>
	/// The sets displayed inside the start button.
	/// </summary>
	public Text StartPointSets;

	/// <summary>
	/// The end point set graph.
	/// </summary>
	public Text EndPointSets;

	/// <summary>
	/// My progress graph.
	/// </summary>
	public WMG_Axis_Graph ProgressGraph;

	/// <summary>
	/// Gets the type of the graph.
	/// </summary>
	/// <value>The type of the graph.</value>
	public string GraphType { get; private set; }
	public BaseExercise MyExercise { get; private set; }

	// ============================== BEGIN PUBLIC METHODS ============================== //

	/// <summary>
	/// Sets the exercise statistics for the given exercise. (reportBaseID_ refers to the uniqueID of the 
	/// base exercise)
	/// </summary>
	public void SetExercise(string reportBaseID_, List<string> reportInstanceIDs_) 
	{
		MyExercise = ExerciseDatabase.Instance.GetBase(reportBaseID_);

		// A report needs at least two instances to show progress; otherwise this object destroys
		// itself.
		if (MyExercise == null || reportInstanceIDs_.Count < 2)
		{
			Destroy(gameObject);
			return;
		}

		ExerciseImage.sprite = MyExercise.Sprite;
		TitleText.text = MyExercise.DisplayName;

		List<ExerciseInstance> exercises = new List<ExerciseInstance>();
		foreach (string exerciseInstanceID_ in reportInstanceIDs_)
		{
			ExerciseInstance foundInstance = ExerciseDatabase.Instance.GetInstance(exerciseInstanceID_);
			if (foundInstance != null)
			{
				exercises.Add(foundInstance);
			}
		}

		if (exercises.Count < 2)
		{
			Destroy(gameObject);
			return;
		}

		GraphType = string.Empty;

		int endPointIndex = exercises.Count - 1;

		// CreatedAt is used when it is set; the MinValue default means it is unset, so the
		// instance start date is used instead.
		if (exercises[0].CreatedAt != System.DateTime.MinValue)
		{
			StartedExerciseDate.text = DisplayDateTime.DateToCalendarFormat(exercises[0].CreatedAt.Date, true, true);
		}
		else
		{
			StartedExerciseDate.text = 
				DisplayDateTime.DateToCalendarFormat(exercises[0].StartedInstanceDate.Date, true, true);
		}

		if (exercises[endPointIndex].CreatedAt != System.DateTime.MinValue)
		{
			LastPerformedExerciseDate.text = 
				DisplayDateTime.DateToCalendarFormat(exercises[endPointIndex].CreatedAt.Date, true, true);
		}
		else
		{
			LastPerformedExerciseDate.text =
				DisplayDateTime.DateToCalendarFormat(exercises[endPointIndex].StartedInstanceDate.Date, true, true);
		}

		// The report type is decided by the first instance only; later instances are assumed to be
		// the same kind.
		if (exercises[0].IsCardio)
		{
			// ============================== Cardio exercise start ============================== //
			float averageDistance = 0;
			float bestDistance = 0;

			float averageIntensity = 0;
			float bestIntensity = 0;

			float averageTime = 0;

			foreach (ExerciseInstance exercise in exercises)
			{
				averageDistance += exercise.Distance;
				averageIntensity += exercise.Intensity;
				averageTime += exercise.Time;

				if (exercise.Distance > bestDistance)
				{
					bestDistance = exercise.Distance;
				}

				if (exercise.Intensity > bestIntensity)
				{
					bestIntensity = exercise.Intensity;
				}
			}

			averageDistance /= exercises.Count;
			averageIntensity /= exercises.Count;
			averageTime /= exercises.Count;


			// Distance is shown if any distance was recorded, then time; intensity is the
			// fallback. For example, runs of 2 and 4 km show an average of 3.0 and a best of 4.0.
			if (averageDistance > 0)
			{
				StartPointTitle.text = "AVG. DISTANCE";
				EndPointTitle.text = "BEST DISTANCE";
				StartPointGraph.text = averageDistance.ToString("####0.0");
				EndPointGraph.text = bestDistance.ToString("####0.0");

				GraphType = "Distance";
			}
			else if (averageTime > 0)
			{
				StartPointTitle.text = "AVG. TIME";
				EndPointTitle.text = "LATEST TIME";
				StartPointGraph.text = averageTime.ToString("####0.0") + " mins";
				EndPointGraph.text = exercises[endPointIndex].Time.ToString("####0.0") + " mins";

				GraphType = "Minutes";
			}
			else
			{
				StartPointTitle.text = "AVG. INTENSITY";
				EndPointTitle.text = "BEST INTENSITY";
				StartPointGraph.text = "Avg. Intensity: " + averageIntensity.ToString("####0.0");
				EndPointGraph.text = "Best Intensity: " + bestIntensity.ToString("####0.0");

				GraphType = "Intensity";
			}
			// ============================== Cardio exercise end ============================== //

		}
		else if (exercises[0].UsesBodyWeight)
		{
			// ============================== Bodyweight exercise begin ============================== //

			int mostRepsIndex = 0;
			int mostRepsAmount = 0;

			for (int i = 0; i < exercises.Count; i++)
			{
				// Finds the exercise with the most reps.
				int temp = 0;
				foreach (string s in exercises[i].Reps)
				{
					// Sums every set's reps as integers, so a non-numeric entry makes this throw.
					// Using >= means ties go to the later instance.
					temp += int.Parse(s);
				}

				if (temp >= mostRepsAmount)
				{
					mostRepsAmount = temp;
					mostRepsIndex = i;
				}
			}

			StartPointTitle.text = "BEST REPS";
			EndPointTitle.text = "LATEST REPS";
			// These labels show the set count and the first set's reps only, and are set only
			// when both instances have at least one set.
			if (exercises[mostRepsIndex].Reps.Length > 0 && exercises[exercises.Count - 1].Reps.Length > 0)
			{
				StartPointGraph.text = exercises[mostRepsIndex].Reps.Length + " Sets x " + 
					exercises[mostRepsIndex].Reps[0] + " Reps";
				EndPointGraph.text = exercises[exercises.Count - 1].Reps.Length + " Sets x " + 
					exercises[exercises.Count - 1].Reps[0] + " Reps";
			}

			GraphType = "Reps";
			// ============================== Bodyweight exercise end ============================== //

		}
		else
		{
			// ============================== Weighted exercise begin ============================== //
			float mostWeight = 0;
			int mostWeightIndex = 0;

			// Store the index of the exercise with the most weight
			for (int i = 0; i < exercises.Count; i++)
			{
				if (mostWeight < exercises[i].Weight)
				{
					mostWeight = exercises[i].Weight;
					mostWeightIndex = i;
				}
			}

			StartPointTitle.text = "BEST WEIGHT";
			EndPointTitle.text = "LATEST WEIGHT";
			StartPointGraph.text = GoalWindow.LbsToLocal(exercises[mostWeightIndex].Weight).ToString("####0.0");
			EndPointGraph.text = GoalWindow.LbsToLocal(exercises[exercises.Count - 1].Weight).ToString("####0.0");

			if (exercises.Count > 1 && exercises[mostWeightIndex].Reps.Length > 0 &&
				exercises[exercises.Count - 1].Reps.Length > 0)
			{
				StartPointSets.text = exercises[mostWeightIndex].Reps.Length + " Sets x " + 
					exercises[mostWeightIndex].Reps[0] + " Reps";
				EndPointSets.text = exercises[exercises.Count - 1].Reps.Length + " Sets x " + 
					exercises[exercises.Count - 1].Reps[0] + " Reps";
			}


			GraphType = "Weights";
			// ============================== Weighted exercise end ============================== //
		}

		SetupGraph(exercises);
	}

	private string GetAllReps(string[] reps_)
	{
		string repString = string.Empty;

		for (int i = 0; i < reps_.Length; i++)
		{
			if (i != 0)
			{
				repString += ", ";
			}

			repString += reps_[i];
		}

		return repString;
	}

	private void SetupGraph(List<ExerciseInstance> exerciseList)
	{
		ProgressGraph.Init();

		if (ProgressGraph.lineSeries.Count == 0)
		{
			ProgressGraph.addSeries();
		}

		WMG_Series reportUserLine = ProgressGraph.lineSeries[0].GetComponent<WMG_Series>();
		reportUserLine.pointValues.Clear();

		for (int i = 0; i < exerciseList.Count; i++)
		{
			ExerciseInstance ex = exerciseList[i];

			// Points are numbered from 1 in list order.
			int graphChartPosition = i + 1;

			// Display according to what type of exercise was used.
			if (!ex.IsCardio)
			{
				// Weights are converted from stored pounds to the user's unit. Body-weight
				// exercises plot the set count, not the reps.
				if (GraphType == "Weights")
				{
					reportUserLine.pointValues.Add(new Vector2(graphChartPosition, 
						GoalWindow.LbsToLocal(ex.Weight)));
				}
				else
				{
					reportUserLine.pointValues.Add(new Vector2(graphChartPosition, ex.Reps.Length));
				}
			}
			else
			{
				ProgressGraph.yAxis.AxisTitleString = GraphType;

				// No branch above ever sets "Distance-Time", so this case is not reached from
				// SetExercise.
				if (GraphType == "Distance-Time")
				{
					if (ex.Time > 0)
					{
						reportUserLine.pointValues.Add(new Vector2(graphChartPosition, ex.Distance/ex.Time));
					}
					else
					{
						reportUserLine.pointValues.Add(new Vector2(graphChartPosition, 0));
					}
				}
				else if (GraphType == "Distance")
				{
					reportUserLine.pointValues.Add(new Vector2(graphChartPosition, ex.Distance));
				}
				else if (GraphType == "Intensity")
				{
					reportUserLine.pointValues.Add(new Vector2(graphChartPosition, ex.Intensity));
				}
				else
				{
					reportUserLine.pointValues.Add(new Vector2(graphChartPosition, ex.Time));
				}
			}
		}
	}

	public void ChangeGraphDisplay()
	{
		return;
	}
}
