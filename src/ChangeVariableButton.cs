/*
 * A tappable setting row that opens the input popup matching its FieldType, then shows the result
 * in ValueField and raises OnValueChanged. Tapped pushes a string, numeric, option or list popup
 * through the UIManager picked in Start. It hands that popup one of the result methods as its
 * callback, along with the current value as the starting value. Each result method updates the
 * shown text and m_value, and the numeric ones also update m_numericValue, which the getters read
 * back. Start must run before Tapped because m_Manager is set only there. FindVariable finds rows
 * in the scene by VariableName.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

#region Change Variable Button

public class ChangeVariableButton : MonoBehaviour
{
    #region Public Variables

        public Text TitleField;
        public Text ValueField;
        public FieldType PopupType;
        public string PopupMessage = string.Empty;
        public string VariableName = string.Empty;
        public bool IsPassword;
        public string ResultLabelText = string.Empty;
        public int SelectedOption;
    #endregion Public Variables

    #region Private Variables

        /// <summary>
        /// Holds the text last shown, including ResultLabelText; for passwords it keeps the real
        /// text while the field shows dots.
        /// </summary>
        string m_value = string.Empty;
        /// <summary>
        /// Shared by int and float results; GetIntValue truncates it, so 2.7 reads back as 2.
        /// </summary>
        float m_numericValue;
        UIManager m_Manager;

        /// <summary>
        /// Labels for the Options type; how many there are decides which UI Tapped opens.
        /// </summary>
        public string[] OptionLables = new string[0];

        public event EventHandler OnValueChanged;

    #endregion Private Variables

    public object ReferenceObject
    {
        get;
        set;
    }

    public NumericPopup.FloatFormatNumber FormatNumberFunction
    {
        get;
        set;
    }

    #region Unity Callbacks

    void Start()
    {
        // Uses the workout part's manager when it is loaded (the Workout product, or scene 3 of a
        // diet app), otherwise the splash manager.
        if(WorkoutToolbar.Instance != null)
        {
            m_Manager = WorkoutToolbar.Instance;
        }
        else
        {
            m_Manager = SplashManager.Instance;
        }
    }

	#endregion Unity Callbacks

	#region Public Methods

	public void Tapped()
    {
        switch(PopupType)
        {
            case FieldType.String:
                StringPopup sp = m_Manager.PushStringPopup(PopupMessage);

                if (IsPassword)
                {
                    sp.TextField.contentType = InputField.ContentType.Password;
                }
                
                sp.OnClosedCallback = StringResult;
                // The popup starts from m_value, so for passwords the real text is passed, not the
                // dots.
                sp.StartingString = GetValue();

                // A username row that still shows "No Account" opens with an empty input instead.
                if(VariableName == "username" && sp.StartingString == "No Account")
                {
                    sp.StartingString = string.Empty;
                }
                break;
            case FieldType.Int:
                NumericPopup ip = m_Manager.PushNumericPopup(PopupMessage, IntResult);

                ip.StartingValue = GetIntValue();
                ip.FloatFormatNumberFunction = FormatNumberFunction;
                break;
            case FieldType.Float:
                NumericPopup fp = m_Manager.PushNumericPopup(PopupMessage);

                // Float popups step by 0.1 and report through the float callback instead of the
                // int one.
                fp.IncrementAmount = 0.1f;
                fp.OnClosedCallbackFloat = FloatResult;
                fp.StartingValue = GetFloatValue();
				fp.FloatFormatNumberFunction = FormatNumberFunction;
				break;
            case FieldType.Options:

                // Two options toggle at once with no popup: the first label switches to the
                // second, and any other value switches to the first.
                if(OptionLables.Length == 2)
                {
                    if(m_value == OptionLables[0])
                    {
                        StringResult(OptionLables[1]);
                    }
                    else
                    {
                        StringResult(OptionLables[0]);
                    }
                }
                else if(OptionLables.Length <= 3)
                {
                    // Up to three labels use a button popup whose callback gets a choice numbered
                    // from 1 (see OptionResult); more than three use a scrolling list with
                    // SelectedOption preselected.
                    Popup op = m_Manager.PushPopup(PopupMessage, "");

                    if(OptionLables.Length == 3)
                    {
                        op.Setup(OptionLables[0], OptionLables[1], OptionLables[2], OptionResult);
                    }
                    else if(OptionLables.Length == 2)
                    {
                        op.Setup(OptionLables[0], OptionLables[1], OptionResult);
                    }
                    else if(OptionLables.Length == 1)
                    {
                        op.Setup(OptionLables[0]);
                    }
                }
                else
                {
                    ListSelectionPopup list = m_Manager.PushSelectionPopup(PopupMessage);

                    for(int i = 0; i < OptionLables.Length; ++i)
                    {
                        list.AddData(OptionLables[i], i, i == SelectedOption);
                    }

                    list.ItemSelectedCallback = SelectionResult;
                }

                break;
            // Custom rows open nothing themselves and only notify listeners, who supply their own
            // UI.
            case FieldType.Custom:
                if(OnValueChanged != null)
                {
                    OnValueChanged(this, EventArgs.Empty);
                }
                break;
        }
    }

    public void StringResult(string val)
    {
        // A unit label is added after a space, so "70" with "kg" shows "70 kg".
        if(ResultLabelText == string.Empty)
        {
            ValueField.text = val;
        }
        else
        {
            ValueField.text = val + " " + ResultLabelText;
        }

        m_value = ValueField.text;

        // Only non-empty passwords are masked, so an unset password still shows as blank.
        if(IsPassword && val != string.Empty)
        {
            ValueField.text = "••••••";
        }

        if(OnValueChanged != null)
        {
            OnValueChanged(this, EventArgs.Empty);
        }
    }

    public void IntResult(int val)
    {
        m_numericValue = val;

        ValueField.text = FormatNumberFunction == null ? val.ToString() : FormatNumberFunction(val);

        if (ResultLabelText != string.Empty)
        {
            ValueField.text = ValueField.text + " " + ResultLabelText;
        }

        m_value = ValueField.text;
        Debug.LogError(VariableName + " set to " + m_numericValue);

        if (OnValueChanged != null)
        {
            OnValueChanged(this, EventArgs.Empty);
        }
    }

    public void FloatResult(float val)
    {
        m_numericValue = val;

        // "##0.##" keeps up to two decimals and drops trailing zeros, so 72.456 shows "72.46" and
        // 5.0 shows "5". A custom formatter receives the value cast to int, so 72.9 is passed as
        // 72.
        ValueField.text = FormatNumberFunction == null ? val.ToString("##0.##") : FormatNumberFunction((int)val);

        if (ResultLabelText != string.Empty)
        {
            ValueField.text = ValueField.text + " " + ResultLabelText;
        }

        m_value = ValueField.text;

        if(OnValueChanged != null)
        {
            OnValueChanged(this, EventArgs.Empty);
        }
    }

    private void OptionResult(int val)
    {
        // Popup choices count from 1, so choice 1 maps to OptionLables[0]. StringResult already
        // raises OnValueChanged, so one choice notifies listeners twice.
        StringResult(OptionLables[val - 1]);

        if (OnValueChanged != null)
        {
            OnValueChanged(this, EventArgs.Empty);
        }
    }

    public void SelectionResult(object val)
    {
        // Only an int index is accepted; anything else is logged and the row keeps its value.
        if(!(val is int))
        {
            Debug.LogError("SelectionResult is being used incorrectly.");
            return;
        }

        int value = (int)val;
        SelectedOption = value;

        ValueField.text = OptionLables[value];

        m_value = ValueField.text;

        if(OnValueChanged != null)
        {
            // Unlike the other results, the sender here is the boxed index rather than this
            // button.
            OnValueChanged(value, EventArgs.Empty);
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

    public static ChangeVariableButton FindVariable(string name)
    {
        // Returns the first match in the array, or null if there is none. FindObjectsOfType only
        // sees active objects and searches the whole scene on every call.
        ChangeVariableButton[] all = GameObject.FindObjectsOfType<ChangeVariableButton>();

        for(int i = 0; i < all.Length; ++i)
        {
            if(all[i].VariableName == name)
            {
                return all[i];
            }
        }

        return null;
    }

	#endregion Public Methods

	#region Enumerations

	public enum FieldType
    {
        String,
        Int,
        Float,
        Options,
        Custom
    }

    #endregion Enumerations
}

#endregion Change Variable Button
