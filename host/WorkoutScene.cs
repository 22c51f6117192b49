// What the scenes and the screen prefabs hold for the workout part (issue 9): only the values the
// code reads from a scene.
using UnityEngine;
using UnityEngine.UI;

public static class WorkoutScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        // A dialog's option labels sit on their own buttons, which Setup shows and hides.
        if (template is Popup popup && popup.OptionButton1 == null)
        {
            popup.OptionButton1 = Text(Child(popup, "Button1"), "Label", "");
            popup.OptionButton2 = Text(Child(popup, "Button2"), "Label", "");
            popup.OptionButton3 = Text(Child(popup, "Button3"), "Label", "");
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
    }

    static GameObject Child(Component owner, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        return child;
    }

    /// <summary>A Text child of a screen or prefab that holds what the scene holds.</summary>
    static Text Text(GameObject owner, string name, string text)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        Text label = child.AddComponent<Text>();
        label.text = text;
        return label;
    }
}
