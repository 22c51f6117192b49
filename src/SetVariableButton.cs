/*
 * A labelled button that edits one named value. Tapped opens the popup that PopupType selects.
 * Each result handler formats the value into ValueField, keeps the text in m_value and any number
 * in m_numericValue, and raises OnValueChanged. GetValue returns that text, and the string popup
 * starts from it. FindVariable finds a button by VariableName among the active objects in the
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetVariableButton : MonoBehaviour
{
	public enum FieldType { String, Int, Float, Options, Custom };
	
	public Text TitleField;
	public Text ValueField;
	
	public string PopupMessage = "";
	public FieldType PopupType;
	
	public string VariableName = "";
	
	public string ResultLabelText = "";
	
	public bool IsPassword;
	
	string m_value = "";
	float m_numericValue = 0;
	
	public int SelectedOption = 0;
	public string[] OptionLables = new string[0];
	
	public object ReferenceObject { get; set; }
	public event System.EventHandler OnValueChanged;
	
	
	public NumericPopup.FloatFormatNumber FormatNumberFunction
	{
		get;
		set;
	}
	
	public void Tapped()
	{
		switch (PopupType)
		{			
		case FieldType.String:
			
			// A password field switches the input to masked entry. A username whose value is "No
			// Account" starts empty.
			StringPopup popup = Toolbar.Instance.PushStringPopup(PopupMessage);
			if (IsPassword)
			{
				popup.TextField.contentType = InputField.ContentType.Password;
			}
			popup.OnClosedCallback = StringResult;
			popup.StartingString = GetValue();
			if (VariableName == "username" && popup.StartingString == "No Account")
			{
				popup.StartingString = "";	
			}
			break;
		case FieldType.Int:
			NumericPopup intPopup = Toolbar.Instance.PushNumericPopup(PopupMessage, IntResult);
			intPopup.StartingValue = GetIntValue();
			intPopup.FloatFormatNumberFunction = FormatNumberFunction;
			break;
		case FieldType.Float:
			// No int callback is passed here; the float result comes back through
			// OnClosedCallbackFloat, and the step is 0.1.
			NumericPopup floatPopup = Toolbar.Instance.PushNumericPopup(PopupMessage, null);
			floatPopup.IncrementAmount = 0.1f;
			floatPopup.OnClosedCallbackFloat = FloatResult;
			floatPopup.StartingValue = GetFloatValue();
			
			floatPopup.FloatFormatNumberFunction = FormatNumberFunction;
			break;
		case FieldType.Options:
			
			// Exactly two labels toggle in place with no popup: if the current text equals the
			// first label the second is chosen, otherwise the first. Up to three labels open a
			// button dialog, and more open a list picker whose values are the label indices.
			if (OptionLables.Length == 2)
			{
				if (m_value == OptionLables[0])
				{
					StringResult(OptionLables[1]);
				}
				else
				{
					StringResult(OptionLables[0]);
				}
			}
			else if (OptionLables.Length <= 3)
			{
				Popup dialog = Toolbar.Instance.PushPopup(PopupMessage, "");
				
				if (OptionLables.Length == 3)
				{
					dialog.Setup(OptionLables[0], OptionLables[1], OptionLables[2], OptionResult);
				}
				else if (OptionLables.Length == 2)
				{
					dialog.Setup(OptionLables[0], OptionLables[1], OptionResult);
				}
				else if (OptionLables.Length == 1)
				{
					dialog.Setup(OptionLables[0]);
				}
			}
			else
			{
				ListSelectionPopup list = Toolbar.Instance.PushSelectionPopup(PopupMessage);
				for (int i = 0; i < OptionLables.Length; ++i)
				{
					// Each item's value is its index, which SelectionResult casts back to int. The
					// item at SelectedOption starts selected.
					list.AddData(OptionLables[i], i, i==SelectedOption);
				}
				
				list.ItemSelectedCallback = SelectionResult;
			}
			
			break;
		case FieldType.Custom:
			if (OnValueChanged != null)
			{
				OnValueChanged(this, System.EventArgs.Empty);
			}
			break;
		}
	}
	
	public void StringResult(string val)
	{
		if (ResultLabelText == "")
		{
			ValueField.text = val;
		}
		else
		{
			ValueField.text = val + " " + ResultLabelText;
		}
		// m_value keeps the unmasked text, including any ResultLabelText suffix, before the mask
		// replaces what is shown.
		m_value = ValueField.text;
		
		if (IsPassword && val != "")
		{
			ValueField.text = "••••••";
		}
		
		if (OnValueChanged != null)
		{
			OnValueChanged(this, System.EventArgs.Empty);
		}
	}
	
	
	public void IntResult(int val)
	{
		m_numericValue = val;
		ValueField.text = FormatNumberFunction != null ? FormatNumberFunction(val) : val.ToString();
		
		if (ResultLabelText != "")
		{
			ValueField.text = ValueField.text + " " + ResultLabelText;
		}
		
		m_value = ValueField.text;
		
		Debug.LogError(VariableName + " set to " + m_numericValue);
		
		if (OnValueChanged != null)
		{
			OnValueChanged(this, System.EventArgs.Empty);
		}
	}
	
	public void FloatResult(float val)
	{
		m_numericValue = val;
		// With a formatter, the float is truncated to int before formatting. Otherwise "##0.##"
		// shows up to two decimals, so 72.456 shows as "72.46".
		ValueField.text = FormatNumberFunction != null ? FormatNumberFunction((int)val) : val.ToString("##0.##");
		
		if (ResultLabelText != "")
		{
			ValueField.text = ValueField.text + " " + ResultLabelText;
		}
		
		m_value = ValueField.text;
		
		if (OnValueChanged != null)
		{
			OnValueChanged(this, System.EventArgs.Empty);
		}
	}

	private void OptionResult(int val)
	{
		// Dialog ids are 1-based, so id 1 selects OptionLables[0].
		StringResult(OptionLables[val-1]);
		
		if (OnValueChanged != null)
		{
			OnValueChanged(this, System.EventArgs.Empty);
		}
	}
	
	public void SelectionResult(object val)
	{
		if (!(val is int))
		{
			Debug.LogError("SelectionResult is being used incorrectly.");
			return;
		}
		
		int value = (int)val;
		SelectedOption = value;
		
		string leText = OptionLables[value];
		ValueField.text = leText;
		m_value = leText;
		
		if (OnValueChanged != null)
		{
			// In this handler listeners receive the boxed index as the sender rather than this
			// button.
			OnValueChanged(value, System.EventArgs.Empty);
		}
	}
	
	public string GetValue()
	{
		return m_value;
	}
	
	public int GetIntValue()
	{
		return (int)m_numericValue;
	}
	public float GetFloatValue()
	{
		return m_numericValue;
	}
	
	public static SetVariableButton FindVariable(string name)
	{
		SetVariableButton[] vars = GameObject.FindObjectsOfType<SetVariableButton>();
		for (int i = 0; i < vars.Length; ++i)
		{
			if (vars[i].VariableName == name)
			{
				return vars[i];
			}
		}
		
		return null;
	}
}
