/*
 * Gathers display names and values through AddData, then on Start opens the native list picker
 * over a snapshot of the names, so every AddData call must come before Start. A pick or a
 * dismissal pops the popup; on suppression the picker is hidden and ItemSelectedCallback gets the
 * value at the clamped selection index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ListSelectionPopup : Popup {
	public delegate void ItemSelected(object value);
	public ItemSelected ItemSelectedCallback
	{
		get;
		set;
	}
	
	public Text SelectionText;
	List<string> m_names = new List<string>();
	List<object> m_data = new List<object>();
	int m_selection;
	
	void Start()
	{
	    BelmelorNative.Instance.PickCustomList(m_names.ToArray(),CategoryPicked, () => {
			PopFromStack();
		});
	}
	
	protected override void OnSupression()
	{
		base.OnSupression();
		
		BelmelorNative.Instance.HidePicker();
		
		m_selection = (int)Mathf.Clamp(m_selection, 0, m_data.Count-1);
		
		if (ItemSelectedCallback != null)
		{
			ItemSelectedCallback(m_data[m_selection]);
		}
	}
	public void AddData(string displayName, object value, bool selected)
	{
		if (selected)
		{
			// The new item's index equals the current count because it is appended just below.
			m_selection = m_names.Count;
			SelectionText.text = displayName;
		}
		m_names.Add(displayName);
		m_data.Add(value);
	}
	
	public void CategoryPicked(long value)
	{
		m_selection = (int)Mathf.Clamp(value, 0, m_data.Count-1);
		SelectionText.text = m_names[m_selection];
		PopFromStack();
	}
}
