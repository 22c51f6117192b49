/*
 * Slides this RectTransform sideways when a mouse drag starts inside it. Update starts one
 * detection coroutine per press. That coroutine measures horizontal travel against AmountToMove
 * and calls GoLeft or GoRight. Each animates toward m_startX or one AmountToMove to either side
 * over 0.25 seconds and updates the offset flags.
 */
using UnityEngine;
using System.Collections;

public class SwipeDetector : MonoBehaviour 
{
	public bool OmniDirectional;
	public int AmountToMove = 100;
	
	private bool m_detecting;
	private bool m_isOffset;
	private bool m_offsetRight;
	private RectTransform m_transform;
	
	private float m_startX;
	
	void Awake()
	{
		m_transform = transform as RectTransform;
		m_startX = m_transform.localPosition.x;
	}
	
	// Use this for initialization
	void Start ()
	{
		m_startX = m_transform.localPosition.x;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!m_detecting && Input.GetMouseButtonDown(0))
		{
			if (RectTransformUtility.RectangleContainsScreenPoint(m_transform, Input.mousePosition))
			{
				StartCoroutine(OnMouseDown());
			}
		}
	}
	
	IEnumerator OnMouseDown()
	{
		m_detecting = true;
		Vector3 start = Input.mousePosition;
		Vector3 current = start;
		// Skips the press frame so that measuring starts on the next frame.
		yield return null;
		
		while (m_detecting)
		{
			current = Input.mousePosition;
			
			float delta = current.x - start.x;
			
			// Omnidirectional mode triggers at half the distance in either direction. Otherwise a
			// full leftward drag opens the panel, and once it is offset only a full rightward drag
			// closes it. With 100, a 60-pixel right drag acts only in omnidirectional mode.
			if (OmniDirectional)
			{
				if (delta > AmountToMove * 0.5f)
				{
					
					GoRight();
					m_detecting = false;

				}
				else if (delta < -AmountToMove * 0.5f)
				{
					
					GoLeft();
					m_detecting = false;
				}
			}
			else if (m_isOffset)
			{
				if (delta > AmountToMove )
				{
					GoRight();
					m_detecting = false;
				}
			}
			else if (delta < -AmountToMove)
			{
				
				GoLeft();
				m_detecting = false;
			}
			
			if (m_detecting)
			{
				m_detecting = Input.GetMouseButton(0);
			}

			yield return null;
		}

		m_detecting = false;
	}

	public void GoLeft()
	{
		// From the right-offset position, a left move returns to rest instead of going further
		// left.
		if (m_offsetRight)
		{
			StartCoroutine(AnimateTransform(m_transform, m_startX, RectTransform.Axis.Horizontal, 0.25f));
			m_isOffset = false;
			m_offsetRight = false;
			return;
		}
		StartCoroutine(AnimateTransform(m_transform, m_startX - AmountToMove, RectTransform.Axis.Horizontal, 0.25f));
		m_isOffset = true;
	}
	
	public void GoRight()
	{
		if (!m_isOffset && !OmniDirectional)
		{
			return;	
		}
		float val = 0;
		// Only in omnidirectional mode does a right move from rest travel AmountToMove to the
		// right. From an offset position it returns to m_startX.
		if (OmniDirectional && !m_isOffset)
		{
			val = AmountToMove;
		}
		StartCoroutine(AnimateTransform(m_transform, m_startX + val, RectTransform.Axis.Horizontal, 0.25f));
		m_isOffset = !m_isOffset;
		m_offsetRight = val != 0;
	}
	
	IEnumerator AnimateTransform(RectTransform xform, float newValue, RectTransform.Axis axis, float time)
	{
		float startValue = 0;
		if (axis == RectTransform.Axis.Horizontal)
		{
			startValue = xform.localPosition.x;
		}
		else
		{
			startValue = xform.localPosition.y;	
		}
		
		// t grows by deltaTime divided by time, so the loop lasts about time seconds. The
		// assignment after the loop lands exactly on newValue.
		for (float t = 0; t < 1; t += Time.deltaTime * (1 / time))
		{
			float val = Mathf.Lerp(startValue, newValue, t);
			
			Vector3 pos = xform.localPosition;
			if (axis == RectTransform.Axis.Horizontal)
			{
				pos.x = val;
			}
			else
			{
				pos.y = val;	
			}
			xform.localPosition = pos;
			
			yield return null;
		}
		Vector3 finalPos = xform.localPosition;
		if (axis == RectTransform.Axis.Horizontal)
		{
			finalPos.x = newValue;
		}
		else
		{
			finalPos.y = newValue;	
		}
		xform.localPosition = finalPos;
		
	}
	
}
