/*
 * Tints the button with its pressed colour while the UI manager's current state has exactly the
 * type named by StateName, and with its normal colour otherwise. The child text takes the same
 * colour. Awake resolves the name with Type.GetType, and an unresolved name gives null, which no
 * state's type equals.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ToolbarButton : MonoBehaviour
{
	public string StateName = "";
	private Button m_button;
	
	private System.Type m_stateType = typeof(UIState);
	
	void Awake()
	{
		m_stateType = System.Type.GetType(StateName);
	}
	
	// Use this for initialization
	void Start ()
	{
		m_button = GetComponent<Button>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (UIManager.ManagerInstance == null)
		{
			return;	
		}
		if (UIManager.ManagerInstance.CurrentState != null && UIManager.ManagerInstance.CurrentState.GetType() == m_stateType)
		{
			m_button.image.color = m_button.colors.pressedColor;
		}
		else
		{
			m_button.image.color = m_button.colors.normalColor;
		}
		
		Text text = GetComponentInChildren<Text>();
		if (text)
		{
			text.color = m_button.image.color;
		}
	}
}
