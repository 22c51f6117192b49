// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace SimpleJSON
{
using UnityEngine;
public class JSONNode
{
    public virtual JSONNode this[string aKey] { get => throw null; set { } }
    public virtual JSONNode this[int aIndex] { get => throw null; set { } }
    public virtual string Value { get; set; }
    public virtual int AsInt { get; set; }
    public virtual float AsFloat { get; set; }
    public virtual bool AsBool { get; set; }
    public virtual JSONArray AsArray { get; set; }
    public virtual JSONClass AsObject { get; set; }
    public virtual IEnumerable<JSONNode> Childs { get; set; }
    public virtual void Add(string aKey, JSONNode aItem) { }
    public virtual bool HasKey(string aKey) => throw null;
    public string SaveToBase64() => throw null;
    public void SaveToFile(string aFileName) { }
    public static JSONNode Parse(string aJSON) => throw null;
    public static JSONNode LoadFromBase64(string aBase64) => throw null;
    public static implicit operator string(JSONNode d) => throw null;
    public static bool operator ==(JSONNode a, object b) => throw null;
    public static bool operator !=(JSONNode a, object b) => throw null;
}
public class JSONArray : global::SimpleJSON.JSONNode, System.Collections.IEnumerable
{
    public IEnumerator GetEnumerator() => throw null;
}
public class JSONClass : global::SimpleJSON.JSONNode, System.Collections.IEnumerable
{
    public IEnumerator GetEnumerator() => throw null;
}
public static class JSON
{
    public static JSONNode Parse(string aJSON) => throw null;
    public static JSONNode Node(string value) => throw null;
    public static JSONNode Node(int value) => throw null;
    public static JSONNode Node(float value) => throw null;
    public static JSONNode Node(bool value) => throw null;
    public static JSONNode ArrayNode(object[] values) => throw null;
}
}
