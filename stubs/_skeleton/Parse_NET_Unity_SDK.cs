// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace Parse
{
using UnityEngine;
public class ParseObject
{
    public ParseObject(string className) { }
    public static ParseObject Create(string className) => throw null;
    public static ParseObject CreateWithoutData(string className, string objectId) => throw null;
    public static T CreateWithoutData<T>(string objectId) where T : ParseObject => throw null;
    public static ParseQuery<ParseObject> GetQuery(string className) => throw null;
    public static Task DeleteAllAsync<T>(IEnumerable<T> objects) where T : ParseObject => throw null;
    public string ObjectId { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public ParseACL ACL { get; set; }
    public bool IsDataAvailable { get; set; }
    public ICollection<string> Keys { get; set; }
    public virtual object this[string key] { get => throw null; set { } }
    public bool ContainsKey(string key) => throw null;
    public void Add(string key, object value) { }
    public virtual void Remove(string key) { }
    public T Get<T>(string key) => throw null;
    public void Increment(string key) { }
    public Task SaveAsync() => throw null;
    public Task DeleteAsync() => throw null;
    public ParseObject() { }
}
public static class ParseExtensions
{
    public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject => throw null;
}
public class ParseUser : global::Parse.ParseObject
{
    public ParseUser() { }
    public static ParseUser CurrentUser { get; set; }
    public static ParseQuery<ParseUser> Query { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Email { get; set; }
    public bool IsAuthenticated { get; set; }
    public Task SignUpAsync() => throw null;
    public static Task<ParseUser> LogInAsync(string username, string password) => throw null;
    public static Task LogOutAsync() => throw null;
    public static Task EnableRevocableSessionAsync() => throw null;
    public static Task RequestPasswordResetAsync(string email) => throw null;
}
public class ParseRole : global::Parse.ParseObject
{
    public ParseRole(string name, ParseACL acl) { }
    public ParseRelation<ParseUser> Users { get; set; }
    public ParseRole() { }
}
public class ParseRelation<T>
{
    public void Add(T obj) { }
}
public class ParseFile
{
    public ParseFile(string name, byte[] data, string mimeType) { }
    public Uri Url { get; set; }
    public Task SaveAsync() => throw null;
    public ParseFile() { }
}
public struct ParseGeoPoint
{
    public ParseGeoPoint(double latitude, double longitude) { }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
public struct ParseGeoDistance
{
    public static ParseGeoDistance FromMiles(double miles) => throw null;
}
public class ParseException : System.Exception
{
    public ErrorCode Code { get; set; }
    public enum ErrorCode
    {
        OtherCause = -1,
        InternalServerError = 1,
        ConnectionFailed = 100,
        ObjectNotFound = 101,
        UsernameTaken = 202,
        SessionMissing = 206,
        InvalidSessionToken = 209,
        InvalidLinkedSession = 251,
    }
}
public class ParseQuery<T>
{
    public ParseQuery<T> Limit(int count) => throw null;
    public ParseQuery<T> OrderByDescending(string fieldName) => throw null;
    public ParseQuery<T> WhereEqualTo(string key, object value) => throw null;
    public ParseQuery<T> WhereNotEqualTo(string key, object value) => throw null;
    public ParseQuery<T> WhereGreaterThan(string key, object value) => throw null;
    public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value) => throw null;
    public ParseQuery<T> WhereLessThan(string key, object value) => throw null;
    public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value) => throw null;
    public ParseQuery<T> WhereContains(string key, string substring) => throw null;
    public ParseQuery<T> WhereWithinDistance(string key, ParseGeoPoint point, ParseGeoDistance maxDistance) => throw null;
    public Task<IEnumerable<T>> FindAsync() => throw null;
    public Task<T> GetAsync(string objectId) => throw null;
}
public class ParseACL
{
    public ParseACL() { }
    public ParseACL(ParseUser owner) { }
    public bool PublicReadAccess { get; set; }
    public bool PublicWriteAccess { get; set; }
    public void SetReadAccess(ParseUser user, bool allowed) { }
    public void SetWriteAccess(ParseUser user, bool allowed) { }
}
public class ParseConfig
{
    public static ParseConfig CurrentConfig { get; set; }
    public static Task<ParseConfig> GetAsync() => throw null;
    public T Get<T>(string key) => throw null;
    public bool TryGetValue<T>(string key, out T result) => throw null;
}
public static class ParseCloud
{
    public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters) => throw null;
}
}
