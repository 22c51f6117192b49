// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace UnityEngine.EventSystems
{

public abstract class UIBehaviour : global::UnityEngine.MonoBehaviour
{
}
public class EventSystem : global::UnityEngine.EventSystems.UIBehaviour
{
    public static EventSystem current { get; set; }
}
public abstract class AbstractEventData
{
}
public class BaseEventData : global::UnityEngine.EventSystems.AbstractEventData
{
    public BaseEventData(EventSystem eventSystem) { }
    public BaseEventData() { }
}
public class PointerEventData : global::UnityEngine.EventSystems.BaseEventData
{
    public PointerEventData(EventSystem eventSystem) { }
    public PointerEventData() { }
}
public interface IEventSystemHandler
{
}
public interface IPointerDownHandler : global::UnityEngine.EventSystems.IEventSystemHandler
{
    void OnPointerDown(PointerEventData eventData);
}
public interface IPointerUpHandler : global::UnityEngine.EventSystems.IEventSystemHandler
{
    void OnPointerUp(PointerEventData eventData);
}
public interface IBeginDragHandler : global::UnityEngine.EventSystems.IEventSystemHandler
{
    void OnBeginDrag(PointerEventData eventData);
}
}
