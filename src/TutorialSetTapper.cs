/*
 * Counts taps down on a set label, colouring the label's parent image green once the count reaches
 * Goal and red while it is below.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialSetTapper : MonoBehaviour 
{
	public int SetNumber{get; set;}
	public float Goal{get; set;}
	public Text CountLabel;
	
	public bool Distance;
	public bool Intensity;
	public bool Minutes;
	public string PopupMessage = "Number of Reps?";
	public float PopupIncrement = 1;

	private float m_count = 3f;

	void Start ()
	{
		// If the label is not a number, such as "?", TryParse leaves both m_count and Goal at 0.
		float.TryParse(CountLabel.text, out m_count);
		Goal = m_count;
	}
	
	public float DisplayCount
	{ 
		get
		{
			return m_count;
		}
		set
		{
			m_count = value;
			CountLabel.text = value.ToString();
			if(DisplayCount >= Goal)
			{
				CountLabel.GetComponentInParent<Image>().color = Color.green;
			}
			else
			{
				CountLabel.GetComponentInParent<Image>().color = new Color(0.9f, 0, 0.05f, 1);
			}
		}
	}

	public void Tap()
	{
		if(CountLabel.text == "?")
		{
			DisplayCount = Goal;
		}
		else
		{
			// Below zero the count wraps to twice the goal; for example, with Goal 10, tapping at
			// 0 shows 20.
			DisplayCount -= 1;
			if(DisplayCount < 0)
			{
				DisplayCount = Goal * 2;
			}
		}
	}

	private void ValSet(float val)
	{
		Debug.LogError("val set " + val);
		DisplayCount = float.Parse(val.ToString("#0.#"));
	}
}
