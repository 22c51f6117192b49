/*
 * Raises OnButtonHeld once the pointer has stayed down for HoldTime seconds, and OnButtonReleased
 * when it is later lifted; beginning a drag counts as a release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler {
	public float HoldTime = 0.01f;
	
	public event EventHandler OnButtonHeld, OnButtonReleased;
	
	bool m_held;
	
	public bool IsDown {
		get;
		private set;
	}
	
	void CheckButton() {
		if (m_held && OnButtonHeld != null) {
			IsDown = true;
			OnButtonHeld.Invoke(gameObject, EventArgs.Empty);
		}
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		m_held = true;
		IsDown = false;
		// IsDown becomes true only if CheckButton still finds m_held set and a held handler
		// attached; a release before HoldTime clears m_held, so nothing fires.
		Invoke("CheckButton", HoldTime);
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		if (IsDown && OnButtonReleased != null) {
			OnButtonReleased.Invoke(gameObject, EventArgs.Empty);
		}
		IsDown = false;
		m_held = false;
	}
	
	public void OnBeginDrag(PointerEventData eventData)
	{
		OnPointerUp(eventData);
	}
}
