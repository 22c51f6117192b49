/*
 * A numeric stepper shown inline. Up and Down repeat a step while the mouse button stays down, and
 * AcceptKeyboardInput opens a number pad whose text is parsed every frame. Each change goes
 * through Value, which refreshes TextField and raises OnValueChanged. A MaxValue of 0 leaves no
 * upper limit, so only MinValue applies.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

public class InlineNumericUpDown : MonoBehaviour {
	public Text TextField;

	public float StartingValue = 1f;
	public float MinValue;
	public float MaxValue;
	public float Increment = 1f;
	public bool AllowTap = true;

	public event EventHandler OnValueChanged;

	public delegate string FormatNumber(float value);
	public FormatNumber FormatCallback { get; set; }

	float m_value;

	// Use this for initialization
	void Awake () {
		m_value = StartingValue;
	}
	
	public void Up() {
		StartCoroutine( HandleMouseDown(Increment) );
	}
	
	public void Down() {
		StartCoroutine( HandleMouseDown(-Increment) );
	}
	
	IEnumerator HandleMouseDown(float change) {
		bool first = true;
		while (Input.GetMouseButton(0)) {
			Value += change;
			
			// Clamping comes after the step, so the setter and OnValueChanged run for the
			// unclamped value first.
			if (MaxValue > 0) {
				Value = Mathf.Clamp(Value, MinValue, MaxValue);
			} else if (Value < MinValue) {
				Value = MinValue;
			}

			// Two frames pass between steps, plus 0.1 s after the first, so a tap gives one step
			// and holding repeats.
			yield return null;
			yield return null;
			
			if (first) {
				yield return new WaitForSeconds(0.1f);
			}
			first = false;
		}
	}

	TouchScreenKeyboard m_keyboard;

	public float Value {
		get { return m_value; }
		set { 
			m_value = value;
			if (FormatCallback == null) {
				if (Increment < 1) {
					// Steps below 1 show one decimal place, so 2.5 is displayed as 2.5.
					TextField.text = value.ToString("########0.0");
				} else {
					TextField.text = value.ToString();
				}
			} else {
				TextField.text = FormatCallback(value);
			}
			if (OnValueChanged != null) {
				// Handlers receive the boxed new value as the sender, not this component.
				OnValueChanged.Invoke(Value, EventArgs.Empty);
			}
		}
	}
	
	public int IntValue {
		// Mathf.RoundToInt rounds halves to the even number, so 2.5 gives 2 and 3.5 gives 4.
		get { return Mathf.RoundToInt( Value ); }
	}
	
	public void AcceptKeyboardInput() {
		if (!AllowTap) return;
		if (m_keyboard != null && m_keyboard.active) return;
		
		TouchScreenKeyboard.hideInput = false;
		m_keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.NumberPad, false, false, false, false);
		StartCoroutine(MonitorKeyboard());
	}
	
	IEnumerator MonitorKeyboard() {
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
				// float.TryParse runs on each frame's keyboard text.
				float parsed;
				if (!float.TryParse( m_keyboard.text, out parsed )) {
					yield return null;
					continue;
				}
				Value = parsed;
				if (MaxValue != 0) {
					Value = Mathf.Clamp(Value, MinValue, MaxValue);
				} else {
					Value = Mathf.Max(MinValue, Value);
				}
				hasSet = true;
			} else if (hasSet) {
				Value = MinValue;
			}
			yield return null;
		}
		m_keyboard = null;
	}
}
