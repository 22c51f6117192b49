// Temporary compile shells of the app's missing classes; replaced by the real classes, one file each.
using UnityEngine;
public class ScrollRectEnsureVisible : MonoBehaviour { public float YOffset; public void CenterOnItem(RectTransform t){} }
