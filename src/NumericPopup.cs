/*
 * A popup for picking a number with hold-to-repeat buttons or the touch keyboard. The Value setter
 * clamps to Min and Max, with a Max of 0 meaning no upper bound, and then formats NumberValue.
 * Value resets to StartingValue at Start and whenever the popup is unsuppressed. On suppression
 * any open keyboard is closed, and unless m_cancelled is set, the integer and float callbacks
 * receive the final value.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NumericPopup : Popup {

	public Text NumberValue;
	public Text NumberLabelValue;
	public GameObject TapPanel;

	public delegate void NumericPopupClosed(int value);
	public delegate void NumericPopupClosedFloat(float value);
	public delegate string FormatNumber(int value);
	public delegate string FloatFormatNumber(float value);
	public NumericPopupClosed OnClosedCallback { get; set; }
	public NumericPopupClosedFloat OnClosedCallbackFloat { get; set; }
	public FormatNumber FormatNumberFunction { get; set; }
	public FloatFormatNumber FloatFormatNumberFunction { get; set; }
	float m_value;
	public float Max = 99999;
	public float Min;
	public float StartingValue;
	public float IncrementAmount;
	
	public float Value {
		get { return m_value; }
		set { 
			m_value = value ;
			if (Max != 0 && m_value > Max) {
				m_value = Max;
			}
			if (m_value < Min) {
				m_value = Min;
			}
			// An integer formatter wins over a float formatter, and it receives the value
			// truncated toward zero.
			if (FormatNumberFunction != null) {
				// The display is formatted from the clamped m_value, so it stays within the range.
				NumberValue.text = FormatNumberFunction((int)m_value);
			} else if (FloatFormatNumberFunction != null) {
				NumberValue.text = FloatFormatNumberFunction(m_value);
			} else {
				if (IncrementAmount < 1f) {
					NumberValue.text = m_value.ToString("########0.0");
				} else {
					NumberValue.text = m_value.ToString();
				}
			}
		}
	}
	
	protected override void OnUnsupressed ()
	{
		base.OnUnsupressed ();
		Value = StartingValue;
	}

	TouchScreenKeyboard m_keyboard;
	
	protected override void OnSupression ()
	{
		base.OnSupression ();
		if (m_keyboard != null)
		{
			m_keyboard.active = false;
			m_keyboard = null;
		}
		if (OnClosedCallback != null && !m_cancelled) {
			// The int cast truncates, so 4.8 reaches the callback as 4.
			OnClosedCallback( (int)m_value );
		}
		if (OnClosedCallbackFloat != null && !m_cancelled) {
			float newVal;
			// The value passes through a string with two decimals, so 1.2500001 reaches the
			// callback as 1.25.
			if (!float.TryParse( m_value.ToString("#######0.##"), out newVal)) {
				newVal = m_value;
			}
			OnClosedCallbackFloat( newVal );
		}
	}

	// Use this for initialization
	protected void Start () {
		Value = StartingValue;
	}
	
	public bool AllowKeyboard {
		get { return TapPanel.activeInHierarchy; }
		set { TapPanel.SetActive( value ); }
	}
	
	public string Label {
		get { return NumberLabelValue.text; }
		set { NumberLabelValue.text = value; }
	}

	public void TapUp() {

		if (m_keyboard != null && m_keyboard.active) {
			m_keyboard.active = false;
		}

		StartCoroutine( HandleTapUp() );
	}

	IEnumerator HandleTapUp() {
		float timeDown = 0;
		// Stops on release or at Max, and a Max of 0 lets the value climb without limit.
		while (Input.GetMouseButton(0) && (Value < Max || Max == 0)) {
			// timeDown adds 0.1 per step whatever the real wait was, so the step doubles after 30
			// steps.
			Value += (timeDown < 3f) ? IncrementAmount : IncrementAmount * 2f;
			
			// The wait drops from 0.1 s to 0.06 s after 10 steps, and to a single frame after 20.
			if (timeDown < 1) {
				yield return new WaitForSeconds(0.1f);
			} else if (timeDown < 2) {
				yield return new WaitForSeconds(0.06f);
			} else {
				yield return null;
			}
			timeDown += 0.1f;
		}
	}

	public void TapDown() {

		if (m_keyboard != null && m_keyboard.active) {
			m_keyboard.active = false;
		}

		StartCoroutine( HandleTapDown() );
	}

	IEnumerator HandleTapDown() {

		float timeDown = 0;
		while (Input.GetMouseButton(0) && Value > Min) {
			Value -= (timeDown < 3f) ? IncrementAmount : IncrementAmount * 2f;
			
			if (timeDown < 1) {
				yield return new WaitForSeconds(0.1f);
			} else if (timeDown < 2) {
				yield return new WaitForSeconds(0.06f);
			} else {
				yield return null;
			}
			timeDown += 0.1f;
		}
	}

	public void AcceptKeyboardInput() {

		if (m_keyboard != null && m_keyboard.active) {
			return;
		}

		// Unlike InlineNumericUpDown, this hides the keyboard's own input field.
		TouchScreenKeyboard.hideInput = true;
		m_keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.NumberPad, false, false, false, false);
		StartCoroutine(MonitorKeyboard());
	}

	IEnumerator MonitorKeyboard() {
		// Without keyboard support, no typed text is ever parsed.
		if (TouchScreenKeyboard.isSupported == false) {
			yield break;
		}

		yield return null;
		if (m_keyboard == null) {
			yield break;
		}

		while (!m_keyboard.active) {
			yield return null;
		}

		bool hasSet = false;
		while (m_keyboard != null && m_keyboard.active) {
			if (m_keyboard.text != string.Empty) {
				float parsed;
				if (!float.TryParse( m_keyboard.text, out parsed )) {
					yield return null;
					continue;
				}
				Value = parsed;
				if (Max != 0) {
					Value = Mathf.Clamp(Value, Min, Max);
				} else if (Value < Min){
					Value = Min;
				}
				hasSet = true;
			} else if (hasSet) {
				// Emptying the field after a parsed entry resets Value to Min.
				Value = Min;
			}
			yield return null;
		}
		m_keyboard = null;
	}
}
