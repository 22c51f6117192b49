/*
 * Keeps an expanded flag and shows ExpandedCharacter or CollapsedCharacter in ExpansionText to
 * match it; StartExpanded sets the first state in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class Expandable : MonoBehaviour {
	public Text ExpansionText;
	public string ExpandedCharacter = "-";
	public string CollapsedCharacter = "+";
	
	private bool m_isExpanded;
	
	public bool StartExpanded;

	// Use this for initialization
	void Awake () {
		Expanded = StartExpanded;
	}

	public bool Expanded {
		get { return m_isExpanded; }
		set { 
			m_isExpanded = value; 
			if (ExpansionText) {
				ExpansionText.text = value ? ExpandedCharacter : CollapsedCharacter;
			}
		}
	}

	public void Toggle() {
		Expanded = !Expanded;
	}
}
