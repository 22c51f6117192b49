// What the scenes and the screen prefabs hold for store, support, rating, app links, ads and scene switching (issue 10): only the values the
// code reads from a scene.
using UnityEngine;
using UnityEngine.UI;

public static class SharedScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        // A dialog's option labels sit on their buttons: Popup.Setup hides a button through the label's parent.
        if (template is Popup popup && popup.OptionButton1 == null)
        {
            popup.OptionButton1 = Text(Child(popup, "Button1"), "Label", string.Empty);
            popup.OptionButton2 = Text(Child(popup, "Button2"), "Label", string.Empty);
            popup.OptionButton3 = Text(Child(popup, "Button3"), "Label", string.Empty);
        }
        // The settings screens hold the account panel, with its privacy link (A11).
        if (template is FastingSettings && template.GetComponentsInChildren<FastingAccountHandler>(true).Length == 0)
        {
            Child(template, "Account").AddComponent<FastingAccountHandler>();
        }
        if (template is WorkoutSettings && template.GetComponentsInChildren<WorkoutAccountHandler>(true).Length == 0)
        {
            Child(template, "Account").AddComponent<WorkoutAccountHandler>();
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

    static Text Text(GameObject owner, string name, string text)
    {
        Text label = Child(owner.transform, name).AddComponent<Text>();
        label.text = text;
        return label;
    }
}
