/*
 * Base dialog state with a title, a message and up to three option buttons. The Setup overloads
 * show or hide each button's parent object and store the callback. ButtonPressed records the id,
 * pops the state and then invokes the callback. Cancel sets m_cancelled before popping, so
 * subclasses can tell a cancel from a confirm during suppression.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup : UIState
{
	public delegate void DialogSelection(int value);
	public enum DesiredButton { No = 1, Yes = 2 }
	
	public Text TitleField;
	public Text MessageField;
	
	public Text OptionButton1;
	public Text OptionButton2;
	public Text OptionButton3;
	
	private int m_buttonPressed = 1;
	
	protected bool m_cancelled;
	
	public DialogSelection SelectionCallback
	{
		get;
		set;
	}
	
	public string Message
	{
		get { return MessageField.text; }
		set	{ MessageField.text = value; }
	}
	
	public string Title
	{
		get { return TitleField.text; }
		set	{ TitleField.text = value; }
	}
	
	public void Setup(string okayMessage)
	{
		OptionButton1.text = okayMessage;
		// Only this one-button overload checks whether the second and third buttons exist before
		// hiding them.
		if (OptionButton2)
		{
			OptionButton2.transform.parent.gameObject.SetActive(false);
		}
		if (OptionButton3)
		{
			OptionButton3.transform.parent.gameObject.SetActive(false);
		}
	}
	
	public void Setup(string button1, string button2, DialogSelection callback)
	{
		OptionButton1.text = button1;
		
		OptionButton2.transform.parent.gameObject.SetActive(true);
		OptionButton2.text = button2;
		
		SelectionCallback = callback;
		OptionButton3.transform.parent.gameObject.SetActive(false);
	}
	
	public void Setup(string button1, string button2, string button3, DialogSelection callback)
	{
		OptionButton1.transform.parent.gameObject.SetActive(true);
		OptionButton2.transform.parent.gameObject.SetActive(true);
		OptionButton3.transform.parent.gameObject.SetActive(true);
		
		OptionButton1.text = button1;
		OptionButton2.text = button2;
		OptionButton3.text = button3;
		SelectionCallback = callback;
	}
	
	/// <summary>
	/// Button ids are 1-based, as OptionResult in SetVariableButton maps id 1 to the first label.
	/// The state is popped before the callback runs, so the callback can push a new state on top.
	/// </summary>
	public virtual void ButtonPressed(int id)
	{
		m_buttonPressed = id;
		PopFromStack();
		
		if (SelectionCallback != null)
		{
			SelectionCallback(id);
		}
	}
	
	public void Cancel()
	{
		m_cancelled = true;
		PopFromStack();
	}
}
