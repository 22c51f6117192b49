// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace UnityEngine
{
public class Object
{
    public string name { get; set; }
    public static implicit operator bool(Object exists) => throw null;
    public static bool operator ==(Object x, Object y) => throw null;
    public static bool operator !=(Object x, Object y) => throw null;
    public static T Instantiate<T>(T original) where T : Object => throw null;
    public static void Destroy(Object obj) { }
    public static void DestroyObject(Object obj, float t) { }
    public static void DontDestroyOnLoad(Object target) { }
    public static T FindObjectOfType<T>() where T : Object => throw null;
    public static T[] FindObjectsOfType<T>() where T : Object => throw null;
}
public class Component : global::UnityEngine.Object
{
    public GameObject gameObject { get; set; }
    public Transform transform { get; set; }
    public T GetComponent<T>() => throw null;
    public T GetComponentInChildren<T>() => throw null;
    public T GetComponentInParent<T>() => throw null;
    public T[] GetComponentsInChildren<T>() => throw null;
    public void SendMessage(string methodName) { }
}
public class Behaviour : global::UnityEngine.Component
{
    public bool enabled { get; set; }
}
public class MonoBehaviour : global::UnityEngine.Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) => throw null;
    public Coroutine StartCoroutine(string methodName) => throw null;
    public Coroutine StartCoroutine(string methodName, object value) => throw null;
    public void StopCoroutine(string methodName) { }
    public void StopAllCoroutines() { }
    public void Invoke(string methodName, float time) { }
}
public class Coroutine : global::UnityEngine.YieldInstruction
{
}
public class AsyncOperation : global::UnityEngine.YieldInstruction
{
}
public class YieldInstruction
{
}
public class WaitForSeconds : global::UnityEngine.YieldInstruction
{
    public WaitForSeconds(float seconds) { }
    public WaitForSeconds() { }
}
public class WaitForEndOfFrame : global::UnityEngine.YieldInstruction
{
}
public class Transform : global::UnityEngine.Component
{
    public Vector3 position { get; set; }
    public Vector3 localPosition { get; set; }
    public Vector3 eulerAngles { get; set; }
    public Quaternion rotation { get; set; }
    public Vector3 localScale { get; set; }
    public Vector3 lossyScale { get; set; }
    public Transform parent { get; set; }
    public int childCount { get; set; }
    public Transform GetChild(int index) => throw null;
    public Transform Find(string n) => throw null;
    public void SetSiblingIndex(int index) { }
    public void SetParent(Transform parent) { }
    public void SetAsFirstSibling() { }
    public void SetAsLastSibling() { }
    public void Rotate(Vector3 eulers) { }
}
public class RectTransform : global::UnityEngine.Transform
{
    public Rect rect { get; set; }
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; }
    public Vector2 offsetMin { get; set; }
    public Vector2 offsetMax { get; set; }
    public Vector2 pivot { get; set; }
    public void SetSizeWithCurrentAnchors(Axis axis, float size) { }
    public void GetWorldCorners(Vector3[] fourCornersArray) { }
    public enum Axis
    {
        Horizontal = 0,
        Vertical = 1,
    }
}
public class GameObject : global::UnityEngine.Object
{
    public GameObject(string name) { }
    public Transform transform { get; set; }
    public GameObject gameObject { get; set; }
    public bool activeSelf { get; set; }
    public bool activeInHierarchy { get; set; }
    public void SetActive(bool value) { }
    public T AddComponent<T>() where T : Component => throw null;
    public T GetComponent<T>() => throw null;
    public T GetComponentInChildren<T>() => throw null;
    public GameObject() { }
}
public class Canvas : global::UnityEngine.Behaviour
{
    public Rect pixelRect { get; set; }
    public float scaleFactor { get; set; }
    public int sortingOrder { get; set; }
}
public class CanvasGroup : global::UnityEngine.Behaviour
{
    public float alpha { get; set; }
    public bool interactable { get; set; }
    public bool blocksRaycasts { get; set; }
}
public class CanvasRenderer : global::UnityEngine.Component
{
    public void SetAlpha(float alpha) { }
}
public class Animator : global::UnityEngine.Behaviour
{
    public void SetBool(string name, bool value) { }
    public void SetTrigger(string name) { }
}
public class Camera : global::UnityEngine.Behaviour
{
    public static Camera main { get; set; }
    public float aspect { get; set; }
}
public class Rigidbody2D : global::UnityEngine.Component
{
    public Vector2 velocity { get; set; }
    public float angularVelocity { get; set; }
    public void AddTorque(float torque) { }
}
public static class Physics
{
    public static bool autoSimulation { get; set; }
}
public static class Physics2D
{
    public static bool autoSimulation { get; set; }
}
public static class Time
{
    public static float deltaTime { get; set; }
}
public class Debug
{
    public static bool isDebugBuild { get; set; }
    public static void Log(object message) { }
    public static void LogWarning(object message) { }
    public static void LogError(object message) { }
    public static void LogError(object message, Object context) { }
    public static void LogException(Exception exception) { }
    public static void ClearDeveloperConsole() { }
}
public class CustomYieldInstruction
{
    public virtual bool keepWaiting { get { return false; } }
}
public class SerializeField : System.Attribute
{
}
public class HideInInspector : System.Attribute
{
}
public class PropertyAttribute : System.Attribute
{
}
public class TooltipAttribute : global::UnityEngine.PropertyAttribute
{
    public TooltipAttribute(string tooltip) { }
    public TooltipAttribute() { }
}
public class HeaderAttribute : global::UnityEngine.PropertyAttribute
{
    public HeaderAttribute(string header) { }
    public HeaderAttribute() { }
}
public class RequireComponent : System.Attribute
{
    public RequireComponent(Type requiredComponent) { }
    public RequireComponent() { }
}
}
