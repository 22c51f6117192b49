using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program the way the host does, in a fresh data folder with a fresh device id, so that
/// each test has its own anonymous user on the shared local server. Tests share one process, so the
/// app's static state is put back to how a new process finds it before each start.
/// </summary>
public static class AppRun
{
    static readonly List<(FieldInfo Field, object Value)> s_statics = Snapshot();

    public static string DataFolder { get; private set; }

    /// <summary>A fresh start of the product; runs frames until the condition holds.</summary>
    public static void Start(string product, Func<bool> until = null, float timeout = 30f)
    {
        DataFolder = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
        Settings.DeviceId = "test-" + Guid.NewGuid().ToString("N");
        Restart(product, until, timeout);
    }

    /// <summary>Starts the product again on the same device and data folder, as a new process would.</summary>
    public static void Restart(string product, Func<bool> until = null, float timeout = 30f)
    {
        Engine.Reset();
        RestoreStatics();
        Settings.DataFolder = DataFolder;
        Program.Start(product);
        if (until != null)
        {
            Assert.True(Engine.RunUntil(until, timeout), "the condition did not hold within " + timeout + " s");
        }
    }

    /// <summary>Starts the product and closes the first-run tutorial, landing on its main screen.</summary>
    public static void StartToMainScreen(string product)
    {
        Start(product, () => Commands.CurrentScreen is IntroTutorial);
        Run("tap IntroTutorial.Close");
    }

    /// <summary>
    /// Workout Pro, which no purchase in this code grants: the maker's server sets it on the user's
    /// row with the master key, and the app reads it when it fetches its user on a resume.
    /// </summary>
    public static void GrantWorkoutPro()
    {
        string key = Environment.GetEnvironmentVariable("PARSE_MASTER_KEY");
        Send(HttpMethod.Put, "/users/" + Parse.ParseUser.CurrentUser.ObjectId, "{\"HasWorkoutPro\":true}", "X-Parse-Master-Key", string.IsNullOrEmpty(key) ? "local-master-key" : key);
        Run("pause");
        Run("wait 2.2");
        Run("resume");
        Assert.True(Until(() => LocalUser.Instance.HasWorkoutPro && !UIManager.ManagerInstance.IsLoading));
    }

    /// <summary>A REST request to the local parse-server, with one more header when given (a session or the master key).</summary>
    public static void Send(HttpMethod method, string path, string json, string header = null, string value = null)
    {
        HttpRequestMessage request = new HttpRequestMessage(method, Settings.ServerUrl + path);
        request.Headers.Add("X-Parse-Application-Id", Settings.AppId);
        if (header != null)
        {
            request.Headers.Add(header, value);
        }
        request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
        Assert.True(new HttpClient().Send(request).IsSuccessStatusCode);
    }

    public static string Run(string command)
    {
        string output = Commands.Run(command);
        Engine.Frame();
        return output;
    }

    /// <summary>Runs the steps with the server address pointing where nothing answers, then puts it back.</summary>
    public static void WithServerUnreachable(Action steps)
    {
        string server = Settings.ServerUrl;
        try
        {
            Settings.ServerUrl = "http://127.0.0.1:9/parse";
            steps();
        }
        finally
        {
            Settings.ServerUrl = server;
        }
    }

    public static bool Until(Func<bool> condition, float timeout = 20f)
    {
        return Engine.RunUntil(condition, timeout);
    }

    public static T Find<T>() where T : Component
    {
        return Commands.Find(typeof(T).Name).FirstOrDefault() as T;
    }

    static List<(FieldInfo, object)> Snapshot()
    {
        List<(FieldInfo, object)> statics = new List<(FieldInfo, object)>();
        foreach (Assembly assembly in new[] { typeof(StartupDirector).Assembly, typeof(GameObject).Assembly })
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.ContainsGenericParameters || type.Namespace == "StandIn")
                {
                    continue;
                }
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral)
                    {
                        statics.Add((field, field.GetValue(null)));
                    }
                }
            }
        }
        return statics;
    }

    static void RestoreStatics()
    {
        foreach ((FieldInfo field, object value) in s_statics)
        {
            if (!field.IsInitOnly)
            {
                field.SetValue(null, value);
            }
            if (value is IList list && !list.IsFixedSize && !list.IsReadOnly)
            {
                list.Clear();
            }
            else if (value is IDictionary dictionary && !dictionary.IsReadOnly)
            {
                dictionary.Clear();
            }
        }
    }
}
