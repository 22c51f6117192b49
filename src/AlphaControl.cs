/*
 * Fades a required CanvasGroup in or out over FadeTime seconds in a coroutine, can destroy the
 * object after a fade-out, and sets interactable and blocksRaycasts to match the final state.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CanvasGroup))]
public class AlphaControl : MonoBehaviour {
	private CanvasGroup m_group;
	public bool DestroyOnFadeOut;
	public float FadeTime = 0.5f;
	// Use this for initialization
	void Start () {
		m_group = GetComponent<CanvasGroup>();
	}
	
	private bool m_fadeIn = true;
	public void FadeOut()
	{
		m_fadeIn = false;
		if (gameObject.activeSelf) {
			StartCoroutine(DoFade());
		}
	}
	
	public void FadeIn() {
		m_fadeIn = true;
		gameObject.SetActive(true);
		StartCoroutine(DoFade());
	}
	
	/// <summary>
	/// On fade-out with DestroyOnFadeOut, destruction happens when the fade ends, unless a
	/// FadeIn has run meanwhile.
	/// </summary>
	private IEnumerator DoFade() {
		// Before Start has cached the group no fade can run, so a destroy is scheduled FadeTime
		// seconds ahead instead.
		if (m_fadeIn == false && DestroyOnFadeOut && m_group == null) {
			DestroyObject(gameObject, FadeTime);
		}
		
		if (m_group == null) yield break;
		
		float time = 0;
		while (time <= 1) {
			if (m_fadeIn) {
				m_group.alpha = time;
			} else {
				m_group.alpha = 1 - time;
			}
			// time rises by one over FadeTime seconds; with FadeTime 0.5 at 60 fps, each frame
			// adds about 0.033.
			time += Time.deltaTime * (1/FadeTime);
			yield return null;
		}
		if (m_fadeIn) {
			m_group.alpha = 1;
		} else {
			m_group.alpha = 0;
			m_group.gameObject.SetActive(false);
			if (DestroyOnFadeOut) {
				DestroyObject(gameObject);
			}
		}
		m_group.interactable = m_fadeIn;
		m_group.blocksRaycasts = m_fadeIn;
		
	}
}
