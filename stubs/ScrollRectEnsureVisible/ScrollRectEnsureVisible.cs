// Stand-in for ScrollRectEnsureVisible, a widely copied uGUI helper script: scrolls the ScrollRect
// it sits on (or under) so that a given item is in the middle of the view.
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectEnsureVisible : MonoBehaviour
{
    /// <summary>Extra scroll, so the item shows this much above the middle.</summary>
    public float YOffset;

    public void CenterOnItem(RectTransform target)
    {
        ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
        RectTransform view = (RectTransform)scrollRect.transform;
        RectTransform content = scrollRect.content;

        // Distance from the content's top edge down to the item's centre, in world units.
        float contentTop = content.position.y + (1f - content.pivot.y) * content.rect.height;
        float itemCentre = target.position.y + (0.5f - target.pivot.y) * target.rect.height;
        float fromTop = contentTop - itemCentre;

        // How far the content must scroll for that centre to sit in the middle of the view.
        float range = content.rect.height - view.rect.height;
        if (range <= 0f)
        {
            scrollRect.verticalNormalizedPosition = 1f;
            return;
        }
        float scroll = fromTop - view.rect.height / 2f + YOffset;
        scrollRect.verticalNormalizedPosition = 1f - System.Math.Clamp(scroll / range, 0f, 1f);
    }
}
