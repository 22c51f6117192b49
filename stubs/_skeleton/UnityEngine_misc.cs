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
public class Texture : global::UnityEngine.Object
{
    public virtual int width { get; set; }
    public virtual int height { get; set; }
}
public class Texture2D : global::UnityEngine.Texture
{
    public Texture2D(int width, int height) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }
    public void Apply() { }
    public void ReadPixels(Rect source, int destX, int destY) { }
    public byte[] EncodeToPNG() => throw null;
    public byte[] EncodeToJPG(int quality) => throw null;
    public bool LoadImage(byte[] data) => throw null;
    public Texture2D() { }
}
public enum TextureFormat
{
    RGB24 = 0,
    BGRA32 = 1,
}
public class Sprite : global::UnityEngine.Object
{
    public Texture2D texture { get; set; }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => throw null;
}
public class TextAsset : global::UnityEngine.Object
{
    public string text { get; set; }
}
public static class Resources
{
    public static T[] LoadAll<T>(string path) where T : Object => throw null;
}
public struct Color
{
    public float r;
    public float g;
    public float b;
    public float a;
    public Color(float r, float g, float b) { }
    public Color(float r, float g, float b, float a) { }
    public static Color red { get; set; }
    public static Color green { get; set; }
    public static Color blue { get; set; }
    public static Color white { get; set; }
    public static Color yellow { get; set; }
    public static Color magenta { get; set; }
    public static Color clear { get; set; }
    public static Color Lerp(Color a, Color b, float t) => throw null;
    public static bool operator ==(Color lhs, Color rhs) => throw null;
    public static bool operator !=(Color lhs, Color rhs) => throw null;
}
public struct Color32
{
    public byte r;
    public byte g;
    public byte b;
    public static implicit operator Color32(Color c) => throw null;
}
public struct Vector2
{
    public float x;
    public float y;
    public Vector2(float x, float y) { }
    public static Vector2 zero { get; set; }
    public static float Distance(Vector2 a, Vector2 b) => throw null;
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => throw null;
    public static Vector2 Scale(Vector2 a, Vector2 b) => throw null;
    public static implicit operator Vector2(Vector3 v) => throw null;
    public static implicit operator Vector3(Vector2 v) => throw null;
}
public struct Vector3
{
    public float x;
    public float y;
    public float z;
    public Vector3(float x, float y) { }
    public Vector3(float x, float y, float z) { }
    public static Vector3 zero { get; set; }
    public static Vector3 one { get; set; }
}
public struct Quaternion
{
    public static Quaternion identity { get; set; }
}
public struct Rect
{
    public Rect(float x, float y, float width, float height) { }
    public Rect(Vector2 position, Vector2 size) { }
    public float x { get; set; }
    public float y { get; set; }
    public float width { get; set; }
    public float height { get; set; }
    public Vector2 position { get; set; }
    public Vector2 size { get; set; }
}
public struct LocationInfo
{
    public float latitude { get; set; }
    public float longitude { get; set; }
}
public static class Mathf
{
    public static float Abs(float f) => throw null;
    public static int Abs(int value) => throw null;
    public static float Ceil(float f) => throw null;
    public static int CeilToInt(float f) => throw null;
    public static float Floor(float f) => throw null;
    public static int FloorToInt(float f) => throw null;
    public static float Round(float f) => throw null;
    public static int RoundToInt(float f) => throw null;
    public static float Clamp(float value, float min, float max) => throw null;
    public static int Clamp(int value, int min, int max) => throw null;
    public static float Max(float a, float b) => throw null;
    public static int Max(int a, int b) => throw null;
    public static float Lerp(float a, float b, float t) => throw null;
}
public static class Random
{
    public static int Range(int minInclusive, int maxExclusive) => throw null;
    public static float Range(float minInclusive, float maxInclusive) => throw null;
}
public static class Application
{
    public static RuntimePlatform platform { get; set; }
    public static bool isEditor { get; set; }
    public static bool isFocused { get; set; }
    public static string persistentDataPath { get; set; }
    public static string productName { get; set; }
    public static string version { get; set; }
    public static SystemLanguage systemLanguage { get; set; }
    public static NetworkReachability internetReachability { get; set; }
    public static void OpenURL(string url) { }
    public static void Quit() { }
}
public enum RuntimePlatform
{
    OSXPlayer = 1,
    IPhonePlayer = 8,
    Android = 11,
}
public enum NetworkReachability
{
    NotReachable = 0,
}
public enum SystemLanguage
{
}
public static class SystemInfo
{
    public static string deviceModel { get; set; }
    public static string deviceName { get; set; }
    public static string deviceUniqueIdentifier { get; set; }
    public static string operatingSystem { get; set; }
}
public class Screen
{
    public static int width { get; set; }
    public static int height { get; set; }
    public static bool fullScreen { get; set; }
    public static int sleepTimeout { get; set; }
}
public class SleepTimeout
{
    public const int NeverSleep = -1;
}
public class Handheld
{
    public static void Vibrate() { }
}
public class Input
{
    public static Vector3 mousePosition { get; set; }
    public static bool GetMouseButton(int button) => throw null;
    public static bool GetMouseButtonDown(int button) => throw null;
    public static bool GetKeyDown(KeyCode key) => throw null;
}
public enum KeyCode
{
    Escape = 27,
}
public class PlayerPrefs
{
    public static bool HasKey(string key) => throw null;
    public static void DeleteAll() { }
    public static int GetInt(string key, int defaultValue) => throw null;
    public static void SetInt(string key, int value) { }
    public static float GetFloat(string key, float defaultValue) => throw null;
    public static void SetFloat(string key, float value) { }
    public static string GetString(string key, string defaultValue) => throw null;
    public static void SetString(string key, string value) { }
}
public class RectTransformUtility
{
    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => throw null;
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => throw null;
}
public class WWW : global::UnityEngine.CustomYieldInstruction, System.IDisposable
{
    public WWW(string url) { }
    public string error { get; set; }
    public string text { get; set; }
    public byte[] bytes { get; set; }
    public static string EscapeURL(string s) => throw null;
    public void Dispose() { }
    public WWW() { }
}
public class TouchScreenKeyboard
{
    public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert) => throw null;
    public static bool hideInput { get; set; }
    public static bool isSupported { get; set; }
    public static bool visible { get; set; }
    public bool active { get; set; }
    public string text { get; set; }
}
public enum TouchScreenKeyboardType
{
    NumberPad = 4,
}
public class AndroidJavaObject : System.IDisposable
{
    public void Call(string methodName, params object[] args) { }
    public ReturnType Call<ReturnType>(string methodName, params object[] args) => throw null;
    public void CallStatic(string methodName, params object[] args) { }
    public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => throw null;
    public FieldType GetStatic<FieldType>(string fieldName) => throw null;
    public void Dispose() { }
}
public class AndroidJavaClass : global::UnityEngine.AndroidJavaObject
{
    public AndroidJavaClass(string className) { }
    public AndroidJavaClass() { }
}
public class AndroidJavaProxy
{
    public AndroidJavaProxy(string javaInterface) { }
    public AndroidJavaProxy() { }
}
public class RectOffset
{
    public int left { get; set; }
}
}
