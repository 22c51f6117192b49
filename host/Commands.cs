// The touch screen's part: the host's input commands, one a line (see README). Tests use the same
// commands, so that a job runs the way a user's taps would run it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs one text command at a time against the live app: printing the top screen's texts, calling a
/// public method on a live component, filling an input field, moving or pausing the engine, or
/// passing an answer to Device.Give. Tap and Type name their target as TYPE or TYPE#N, and Pick
/// resolves it through Find. Find sorts the live, enabled components by how near they sit to the
/// top of UIManager's screen stack, which it reads through reflection from a private field. Tap
/// turns each word into its parameter's type, runs the call through Device.Touch, and starts any
/// coroutine the call returns.
/// </summary>
public static class Commands
{
    /// <summary>Runs one command line and returns what it prints; "quit" returns null.</summary>
    public static string Run(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with "#" print nothing, so a script can hold comments.
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return string.Empty;
        }
        // Splitting into at most two parts keeps the arguments whole: "tap Foo.Bar 1 2" gives
        // "tap" and "Foo.Bar 1 2".
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "show":
                return Show();
            case "tap":
                return Tap(rest);
            case "type":
                return Type(rest);
            case "wait":
                // The seconds are read in the invariant culture, so "0.5" means the same under any
                // locale; text that is not a number throws out of Run.
                Engine.RunFor(float.Parse(rest, CultureInfo.InvariantCulture));
                return string.Empty;
            case "pause":
                Engine.Pause(true);
                return string.Empty;
            case "resume":
                Engine.Pause(false);
                return string.Empty;
            case "give":
                try
                {
                    Device.Give(rest);
                }
                catch (Exception e)
                {
                    // An answer whose callback throws is logged and the app goes on, as in Unity.
                    Debug.LogException(e);
                    return "exception: " + e.Message;
                }
                return string.Empty;
            case "quit":
                // Returning null instead of an empty string lets the caller tell quit apart from a
                // command that printed nothing.
                return null;
        }
        return "unknown command: " + words[0];
    }

    /// <summary>The screen on top of the current screen stack, or null before one is up.</summary>
    public static UIState CurrentScreen
    {
        get
        {
            UIManager manager = UIManager.ManagerInstance;
            return manager != null ? manager.CurrentState : null;
        }
    }

    /// <summary>The text of every active Text under the object, in hierarchy order.</summary>
    public static List<string> Texts(Component root)
    {
        List<string> texts = new List<string>();
        foreach (Text text in root.GetComponentsInChildren<Text>())
        {
            if (!string.IsNullOrEmpty(text.text))
            {
                texts.Add(text.text);
            }
        }
        return texts;
    }

    static string Show()
    {
        UIState screen = CurrentScreen;
        if (screen == null)
        {
            return "screen: none";
        }
        StringBuilder output = new StringBuilder("screen: " + screen.GetType().Name + (screen.IsLoading ? " (loading: " + screen.LoadingMessage + ")" : string.Empty));
        foreach (string text in Texts(screen))
        {
            // Continuation lines of a multi-line text get the same two-space indent, so each text
            // stays visibly one entry.
            output.Append("\n  " + text.Replace("\n", "\n  "));
        }
        return output.ToString();
    }

    /// <summary>
    /// The live, active components of the named type, the one nearest the top of the screen stack
    /// first: those under the top screen, then under each screen below it, then the rest.
    /// </summary>
    public static List<Component> Find(string typeName)
    {
        List<Component> found = new List<Component>();
        foreach (GameObject root in Engine.LiveRoots)
        {
            foreach (Component c in root.GetComponentsInChildren<Component>(false))
            {
                // Passing false skips inactive objects. Disabled Behaviours are dropped, and
                // components that are not Behaviours, such as Transform, always pass.
                if (c.GetType().Name == typeName && (!(c is Behaviour b) || b.enabled))
                {
                    found.Add(c);
                }
            }
        }
        List<UIState> stack = Stack();
        // OrderBy is stable, so components at the same depth keep hierarchy order and TYPE#N
        // counts through them in that order.
        return found.OrderBy(c => Depth(c, stack)).ToList();
    }

    static List<UIState> Stack()
    {
        List<UIState> stack = new List<UIState>();
        UIManager manager = UIManager.ManagerInstance;
        if (manager != null)
        {
            // If the field does not exist, GetField returns null and the GetValue call throws.
            FieldInfo field = typeof(UIManager).GetField("m_stack", BindingFlags.Instance | BindingFlags.NonPublic);
            stack.AddRange((IEnumerable<UIState>)field.GetValue(manager));
        }
        return stack;
    }

    static int Depth(Component c, List<UIState> stack)
    {
        for (Transform t = c.transform; t != null; t = t.parent)
        {
            // The walk goes up through the parents, so the nearest enclosing stack screen decides
            // the depth; a lower index sorts first.
            int index = stack.IndexOf(t.GetComponent<UIState>());
            if (index >= 0)
            {
                return index;
            }
        }
        // A component under no stacked screen gets the stack's count and sorts after every stacked
        // one.
        return stack.Count;
    }

    /// <summary>TYPE or TYPE#N, the Nth (from 1) in Find's order.</summary>
    static Component Pick(string spec)
    {
        string[] parts = spec.Split('#');
        // N counts from 1, so "Button#2" is the second match; when fewer match, null is returned
        // and callers report "no active".
        int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        List<Component> found = Find(parts[0]);
        return found.Count >= n ? found[n - 1] : null;
    }

    static string Tap(string rest)
    {
        string[] words = rest.Split(' ', 2);
        // The method or field name is whatever follows the last dot.
        int dot = words[0].LastIndexOf('.');
        if (dot < 0)
        {
            return "usage: tap TYPE.METHOD [ARGS]";
        }
        Component target = Pick(words[0].Substring(0, dot));
        string name = words[0].Substring(dot + 1);
        if (target == null)
        {
            return "no active " + words[0].Substring(0, dot);
        }
        string[] args = words.Length > 1 ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
        // A match needs its required parameter count to be at most the number of words and its
        // total parameter count at least that many. For example, M(int a, int b = 2) accepts 1 or
        // 2 words. Overloads are tried in reflection order.
        MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
        if (method == null)
        {
            return "no public method " + name + " with " + args.Length + " argument(s) on " + target.GetType().Name;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            // Trailing parameters without a word take their declared default values.
            values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
        }
        object result;
        try
        {
            // Invoke wraps a thrown exception in TargetInvocationException, so the catch reports
            // the inner exception.
            result = Device.Touch(() => method.Invoke(target, values));
        }
        catch (TargetInvocationException e)
        {
            // A tap that throws is logged and the app goes on, as in Unity.
            Debug.LogException(e.InnerException);
            return "exception: " + e.InnerException.Message;
        }
        if (result is IEnumerator routine && target is MonoBehaviour mb)
        {
            // Invoke only creates the enumerator; the coroutine runs only once it is started on
            // the target.
            mb.StartCoroutine(routine);
        }
        // Values are echoed as "=> value"; void calls and coroutines print nothing.
        return method.ReturnType == typeof(void) || result is IEnumerator ? string.Empty : "=> " + result;
    }

    static object Convert(string text, System.Type type)
    {
        if (type.IsEnum)
        {
            // Enum.Parse matches member names case-sensitively, so the word must match a name
            // exactly.
            return Enum.Parse(type, text);
        }
        if (!type.IsValueType && type != typeof(string)) return Engine.LiveRoots.SelectMany(r => r.GetComponentsInChildren<Component>(false)).FirstOrDefault(c => c.name == text && type.IsInstanceOfType(c)); // an object: the live one of that name, else null
        // Parsing uses the invariant culture, so "1.5" becomes a float and "true" becomes a bool.
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    static string Type(string rest)
    {
        string[] words = rest.Split(' ', 2);
        int dot = words[0].LastIndexOf('.');
        if (dot < 0)
        {
            return "usage: type TYPE.FIELD TEXT";
        }
        Component target = Pick(words[0].Substring(0, dot));
        if (target == null)
        {
            return "no active " + words[0].Substring(0, dot);
        }
        string name = words[0].Substring(dot + 1);
        // A field is looked up before a property, public or private.
        object value = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(target)
            ?? target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(target);
        if (!(value is InputField field))
        {
            return "no InputField " + name + " on " + target.GetType().Name;
        }
        string text = words.Length > 1 ? words[1] : string.Empty;
        field.text = text;
        // Setting text alone does not raise onEndEdit; invoking it runs the handlers that act when
        // a user finishes typing.
        field.onEndEdit.Invoke(text);
        return string.Empty;
    }
}
