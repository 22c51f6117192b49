/*
 * Each frame collects the child canvases and sums their widths in Horizontal mode or their heights
 * otherwise. Width and Height report the pixel size of the canvas found in Start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class ScrollableLayout : MonoBehaviour {
	
	public enum FlowModes { Vertical, Horizontal, TwoByTwoVertical };
	
	public FlowModes FlowStyle;
	
	Canvas myCanvas;
	Canvas[] children = new Canvas[0];
	
	float m_scrollPos;
	
	void Start () {
		myCanvas = GetComponent<Canvas>();
	}
	
	// Update is called once per frame
	void Update () {
		children = GetComponentsInChildren<Canvas>();
		
		float total = 0;
		foreach (Canvas child in children)
		{
			// GetComponentsInChildren includes this object's own canvas, so it is skipped here.
			if (child == myCanvas)
			{
				continue;	
			}
			
			RectTransform xform = child.GetComponent<RectTransform>();
			if (FlowStyle == FlowModes.Horizontal)
			{
				total += xform.rect.width;
			}
			else
			{
				total += xform.rect.height;
			}
		}
		
	}
	
	public float Width
	{
		get { return myCanvas.pixelRect.width; }
	}
	
	public float Height
	{
		get { return myCanvas.pixelRect.height; }	
	}
}
