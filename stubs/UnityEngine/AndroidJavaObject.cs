// Stands in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy. There is no
// Android runtime; every call is answered with the type's default (a static object field with a
// handle to that object), as an iOS build would never reach them, except the two plug-in answers
// the app waits for (AndroidPlugins.cs). BelmelorNative makes its plug-in calls on every platform
// (notifications, permissions, the image picker), so each call is kept as "android" for the host
// to print.
using System;
using StandIn;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;

        protected AndroidJavaObject(string className)
        {
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Keep(methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)(Keep(methodName, args) ?? default(ReturnType));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Keep(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return (ReturnType)(Keep(methodName, args) ?? default(ReturnType));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (typeof(FieldType) == typeof(AndroidJavaObject))
                return (FieldType)(object)new AndroidJavaObject(m_ClassName + "." + fieldName);
            return default(FieldType);
        }

        public void Dispose()
        {
        }

        object Keep(string methodName, object[] args)
        {
            Kept.Keep("android", m_ClassName + "." + methodName + "(" + string.Join(", ", args) + ")");
            return AndroidPlugins.Answer(m_ClassName, methodName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    // No Java side ever calls the proxy back.
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }
}
