/*
 * Slide-down panel for choosing a portion multiplier. Awake records the panel's laid-out height
 * and collapses it to zero; Show resets the tracker to 1 and animates back to that height, and
 * Hide animates it to zero. Multiplyer follows the tracker through its change event, and the
 * calculator's scrolling stays locked while the panel is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PortionPanel : MonoBehaviour 
{
	public GameObject Shadow;
	public InlineNumericUpDown PortionTracker;
	
	private RectTransform rectTransform;
	private float m_height = 250.0f;

	public float Multiplyer {
		get;
		set;
	}

	void Awake()
	{
		rectTransform = transform as RectTransform;
		m_height = rectTransform.rect.height;
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.0f);
	}

	void Start()
	{
		PortionTracker.OnValueChanged += PortionTracker_OnValueChanged;
	}

	public void Show(float increment, InlineNumericUpDown.FormatNumber formatter)
	{
		PortionTracker.FormatCallback = formatter;
		Multiplyer = 1.0f;
		PortionTracker.Value = 1.0f;
		PortionTracker.Increment = increment;
		Shadow.SetActive(true);

		StartCoroutine(CalculatorWindow.Instance.AnimateTransform(rectTransform, m_height, RectTransform.Axis.Vertical, 0.25f));
		// Scrolling locks only after the 0.25 s opening animation has run, and Hide cancels this
		// pending call so that a quick close cannot lock it afterward.
		Invoke("Lock", 0.25f);
	}

	public void Hide()
	{
		PortionTracker.FormatCallback = null;
		Shadow.SetActive(false);

		StartCoroutine(CalculatorWindow.Instance.AnimateTransform(rectTransform, 0.0f, RectTransform.Axis.Vertical, 0.25f));
		CancelInvoke("Lock");
		Unlock();
	}

	void Lock()
	{
		CalculatorWindow.Instance.ScrollingLocked = true;
	}

	void Unlock()
	{
		CalculatorWindow.Instance.ScrollingLocked = false;
	}

	public void SetPortion(float multiplier)
	{
		PortionTracker.Value = multiplier;
	}

	void PortionTracker_OnValueChanged(object sender, EventArgs e)
	{
		Multiplyer = PortionTracker.Value;
	}

	public Rect GetScreenRect()
	{
		// The panel normally sits at zero height, so it is measured as if open and then left
		// collapsed again.
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_height);
		Rect r = BelmelorHelper.GetScreenRectFromRectTransform(rectTransform);
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.0f);
		return r;
	}
}
