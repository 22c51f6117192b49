/*
 * Fades its object in from transparent each time it is enabled, after an optional FadeDelay. It
 * uses the CanvasGroup alpha when one exists and otherwise the alpha of the Graphic colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AlphaFader : MonoBehaviour {
	public float FadeDelay;
	public float FadeTime = 1f;

	// Use this for initialization
	void OnEnable() {
		// A CanvasGroup takes priority over a Graphic on the same object.
		CanvasGroup group = GetComponent<CanvasGroup>();
		if (group) {
			group.alpha = 0;
			StartCoroutine(FadeIn(group));
		} else {
			Graphic gfx = GetComponent<Graphic>();
			Color startColor = gfx.color;
			startColor.a = 0;
			gfx.color = startColor;
			StartCoroutine(FadeIn(gfx));
		}
	}
	
	IEnumerator FadeIn(Graphic gfx) {
		if (gfx == null) yield break;
		
		if (FadeDelay > 0) {
			yield return new WaitForSeconds(FadeDelay);
		}
		
		Color startColor = gfx.color;
		while (startColor.a < 1f) {
			// Alpha rises by 1/FadeTime per second and is capped at 1, so with FadeTime 1 the fade
			// takes about one second.
			startColor.a += Time.deltaTime * (1/FadeTime);
			if (startColor.a > 1f) {
				startColor.a = 1f;
			}
			gfx.color = startColor;
			yield return null;
		}
	}

	IEnumerator FadeIn(CanvasGroup group) {
		
		if (FadeDelay > 0) {
			yield return new WaitForSeconds(FadeDelay);
		}
		
		while (group.alpha < 1f) {
			group.alpha += Time.deltaTime * (1/FadeTime);
			if (group.alpha > 1f) {
				group.alpha = 1f;
			}
			yield return null;
		}
	}
}
