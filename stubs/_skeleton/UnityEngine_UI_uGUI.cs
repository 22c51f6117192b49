// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace UnityEngine.UI
{

public abstract class Graphic : global::UnityEngine.EventSystems.UIBehaviour
{
    public virtual Color color { get; set; }
    public RectTransform rectTransform { get; set; }
    public CanvasRenderer canvasRenderer { get; set; }
    public virtual Texture mainTexture { get; set; }
    public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
}
public abstract class MaskableGraphic : global::UnityEngine.UI.Graphic
{
}
public class Text : global::UnityEngine.UI.MaskableGraphic
{
    public virtual string text { get; set; }
}
public class Image : global::UnityEngine.UI.MaskableGraphic
{
    public Sprite sprite { get; set; }
    public Sprite overrideSprite { get; set; }
    public Type type { get; set; }
    public FillMethod fillMethod { get; set; }
    public float fillAmount { get; set; }
    public enum Type
    {
        Filled = 3,
    }
    public enum FillMethod
    {
        Vertical = 1,
    }
}
public class RawImage : global::UnityEngine.UI.MaskableGraphic
{
    public Texture texture { get; set; }
}
public struct ColorBlock
{
    public Color normalColor { get; set; }
    public Color pressedColor { get; set; }
}
public class Selectable : global::UnityEngine.EventSystems.UIBehaviour
{
    public bool interactable { get; set; }
    public ColorBlock colors { get; set; }
    public Image image { get; set; }
    public virtual void Select() { }
}
public class Button : global::UnityEngine.UI.Selectable
{
    public ButtonClickedEvent onClick { get; set; }
    public virtual void OnPointerClick(PointerEventData eventData) { }
    public class ButtonClickedEvent : global::UnityEngine.Events.UnityEvent
    {
    }
}
public class Toggle : global::UnityEngine.UI.Selectable
{
    public bool isOn { get; set; }
}
public class Slider : global::UnityEngine.UI.Selectable
{
    public float minValue { get; set; }
    public float maxValue { get; set; }
    public virtual float value { get; set; }
}
public class InputField : global::UnityEngine.UI.Selectable
{
    public string text { get; set; }
    public Graphic placeholder { get; set; }
    public ContentType contentType { get; set; }
    public InputType inputType { get; set; }
    public int selectionAnchorPosition { get; set; }
    public int selectionFocusPosition { get; set; }
    public enum ContentType
    {
        Password = 7,
    }
    public enum InputType
    {
        Standard = 0,
    }
}
public class ScrollRect : global::UnityEngine.EventSystems.UIBehaviour
{
    public float horizontalNormalizedPosition { get; set; }
    public float verticalNormalizedPosition { get; set; }
}
public abstract class LayoutGroup : global::UnityEngine.EventSystems.UIBehaviour
{
    public RectOffset padding { get; set; }
}
public class GridLayoutGroup : global::UnityEngine.UI.LayoutGroup
{
    public Vector2 cellSize { get; set; }
    public Vector2 spacing { get; set; }
    public int constraintCount { get; set; }
}
public class AspectRatioFitter : global::UnityEngine.EventSystems.UIBehaviour
{
    public float aspectRatio { get; set; }
}
public class CanvasScaler : global::UnityEngine.EventSystems.UIBehaviour
{
    public float matchWidthOrHeight { get; set; }
}
}
