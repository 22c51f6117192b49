// What the scenes and the screen prefabs hold for accounts and reminders: only the values the
// code reads from a scene.
using UnityEngine;
using static Scenes;
using UnityEngine.UI;

public static class AccountScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        // A dialog's button labels sit on their own buttons, which Setup shows and hides.
        // Each product's account rows, "username" and "password", and the handler that binds them:
        // the diet apps' on their account screen, the fasting and workout products' in their settings
        // (inside a diet app, the fasting and workout parts share the diet app's account screen).
        string product = Application.productName;
        if (template is AccountSetupMenu)
        {
            foreach (SetVariableButton row in Rows<SetVariableButton>(template, typeof(AccountHandler)))
            {
                row.VariableName = row.name;
                row.IsPassword = row.name == "password";
            }
        }
        else if (template is FastingSettings && product == "Fasting" || template is WorkoutSettings && product == "Workout")
        {
            System.Type handler = product == "Fasting" ? typeof(FastingAccountHandler) : typeof(WorkoutAccountHandler);
            foreach (ChangeVariableButton row in Rows<ChangeVariableButton>(template, handler))
            {
                row.VariableName = row.name;
                row.IsPassword = row.name == "password";
            }
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
    }

    /// <summary>An "Account" child of the screen with the handler and its two rows.</summary>
    static T[] Rows<T>(Component screen, System.Type handler) where T : Component
    {
        GameObject account = Child(screen.gameObject, "Account");
        account.AddComponent(handler);
        return new[] { Child(account, "username").AddComponent<T>(), Child(account, "password").AddComponent<T>() };
    }

}
