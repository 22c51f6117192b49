/*
 * A text-entry popup. Start fills the field with StartingString and focuses it, then focuses it
 * again 0.1 seconds later, so StartingString must be set before Start runs. On suppression it
 * passes the text to OnClosedCallback, unless Cancel set m_cancelled, in which case only
 * OnCancelledCallback runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class StringPopup : Popup
{
	public InputField TextField;
	
	public string StartingString = "";
	
	public delegate void StringPopupClosed(string value);
	public delegate void PopupCancelledCallback();
	
	public StringPopupClosed OnClosedCallback { get; set; } 
	public PopupCancelledCallback OnCancelledCallback { get; set; }
	
	protected override void OnUnsupressed ()
	{
		base.OnUnsupressed ();
	}
	
	protected override void OnSupression ()
	{
		base.OnSupression ();
		if (OnClosedCallback != null && !m_cancelled)
		{
			OnClosedCallback(TextField.text);
		}
		
		if (m_cancelled && OnCancelledCallback != null)
		{
			OnCancelledCallback();
		}
	}
	
	new protected void Start()
	{
		TextField.text = StartingString;
		TextField.Select();
		
		Invoke("ShowKeyboard", 0.1f);
	}
	
	void ShowKeyboard()
	{
		TextField.Select();
	}
}
