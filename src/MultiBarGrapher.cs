/*
 * Animates a row of bars, one per child of this object, to heights proportional to the values it
 * is given, and labels each bar with its value and a unit suffix. ChangeGraphValues sets labels
 * and target heights and starts GrowBarsOneByOne. That coroutine eases the bars in turn, and
 * EndGraphGrowth stops it and snaps every bar to its target.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MultiBarGrapher : MonoBehaviour
{
	public RectTransform HighestPoint;
	public float defaultSize = -30f;
	public float lowestValue = 0;
	public string ValueDesignation = " hrs";

	private float GrowthSpeed = 12f;
	private float[] BarSizes;
	private RectTransform[] AllBars;

	private double GraphHighEnd;

	void Awake()
	{
		// Bars are collected before HighestPoint is parented here.
		BarSizes = new float[transform.childCount];
		AllBars = new RectTransform[BarSizes.Length];

		for(int i = 0; i < transform.childCount; i++)
		{
			AllBars[i] = transform.GetChild(i).GetComponent<RectTransform>();
			BarSizes[i] = 0f;
		}

		HighestPoint.SetParent(this.transform);
	}

	public void ChangeGraphValues(float[] newValues_)
	{
		// Are the values and bars the same size?

		if(BarSizes.Length == newValues_.Length)
		{
			// The scale's top is the largest value, but never below lowestValue.
			GraphHighEnd = (double)lowestValue;

			for(int i = 0; i < BarSizes.Length; i++)
			{
				BarSizes[i] = newValues_[i];
			}

            for (int j = 0; j < AllBars.Length; j++)
            {
                Text BarValue = AllBars[j].GetComponentInChildren<Text>();

                double checkedValue = (double)BarSizes[j];
                // Labels show one decimal truncated, not rounded: 16.57 gives decimal 5 and whole
                // part floor(16.57) = 16, so "16.5 hrs".
                int decimalValue = Mathf.FloorToInt((float)(checkedValue) % 1 * 10);
                int noDecimal = (int)(Mathf.Floor((float)checkedValue - (float)(decimalValue / 10)));

                if (checkedValue > GraphHighEnd)
                {
                	GraphHighEnd = (double)checkedValue;
                }

                if (checkedValue > 0)
                {
                	BarValue.text = noDecimal + "." + decimalValue + ValueDesignation;
                }
                else BarValue.text = "0.0" + ValueDesignation;
            }

			// Get the distance between defaultSize and the top of this bar graph.

			float barDistance = Vector2.Distance(new Vector2(0f, HighestPoint.offsetMax.y), new Vector2(0f, (float)defaultSize));

			for(int i = 0; i < AllBars.Length; i++)
			{
				// Example: values [8, 16], defaultSize -30 and a HighestPoint top of 170 give a
				// distance of 200, so the targets are 0.5 × 200 - 30 = 70 and 170. A zero top
				// gives NaN, which falls back to defaultSize.
				float sizeFactor = ((float)(BarSizes[i] / GraphHighEnd));
				if(sizeFactor > 1f) { Debug.Log("Bar Factor at it's highest point"); sizeFactor = 1f; }

				float tempSize = ((sizeFactor * barDistance) + defaultSize);

				if(float.IsNaN(tempSize) || float.IsInfinity(tempSize))
				{ BarSizes[i] = defaultSize; }
				else
				{
					if(tempSize >= defaultSize) { BarSizes[i] = tempSize; }
					else { BarSizes[i] = defaultSize; }
				}
			}

			// Started by name so EndGraphGrowth can stop it by name.
			StartCoroutine("GrowBarsOneByOne");
		}
		else
		{ Debug.LogError("Values do not match array size. See " + gameObject.name); }
	}

	IEnumerator GrowBarsOneByOne()
	{
		// Has to be in a coroutine for the GrowBarsOneByOne function to work right.

		yield return new WaitForEndOfFrame();

		float correctMoving = 0.05f;

		for(int i = 0; i < AllBars.Length; i++)
		{
			RectTransform BarRectTrans = AllBars[i];
			Vector2 BarSizeVector;

			// Is it sizing up or down?

			if(BarRectTrans.offsetMax.y < BarSizes[i])
			{
				// Each bar eases toward its target every frame until within 0.05, and only then
				// does the next bar start.
				while(BarRectTrans.offsetMax.y < (BarSizes[i] - correctMoving))
				{
					yield return new WaitForEndOfFrame();
					BarSizeVector = new Vector2(BarRectTrans.offsetMax.x, BarSizes[i]);
					BarRectTrans.offsetMax = Vector2.Lerp(BarRectTrans.offsetMax,
					                                      BarSizeVector,
					                                      GrowthSpeed * Time.deltaTime);
				}
			}
			else if(BarRectTrans.offsetMax.y > BarSizes[i])
			{
				while(BarRectTrans.offsetMax.y > (BarSizes[i] + correctMoving))
				{
					yield return new WaitForEndOfFrame();
					BarSizeVector = new Vector2(BarRectTrans.offsetMax.x, BarSizes[i]);
					BarRectTrans.offsetMax = Vector2.Lerp(BarRectTrans.offsetMax,
					                                      BarSizeVector,
					                                      GrowthSpeed * Time.deltaTime);
				}
			}
		}
	}

	public void EndGraphGrowth()
	{
		StopCoroutine("GrowBarsOneByOne");

		for(int i = 0; i < AllBars.Length; i++)
		{
			RectTransform BarRectTrans = AllBars[i];
			BarRectTrans.offsetMax = new Vector2(BarRectTrans.offsetMax.x, BarSizes[i]);
		}
	}
}
