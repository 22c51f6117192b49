// What the scenes and the screen prefabs hold for the parts no product screen reaches: only the values the
// code reads from a scene, and the spare panel that holds those parts when tapped.
using StandIn;
using UnityEngine;

public static class SpareScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        // The workout list's grid starts with its instructions row.
        if (template is WorkoutSelector selector)
        {
            GameObject grid = new GameObject("Grid");
            grid.transform.SetParent(selector.transform);
            new GameObject("Instructions").transform.SetParent(grid.transform);
            selector.Grid = (RectTransform)grid.transform;
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
        if (buildIndex == 0)
        {
            GameObject panel = new GameObject("SpareParts");
            panel.AddComponent<SpareParts>();
            Object.DontDestroyOnLoad(panel);
        }
    }
}

/// <summary>
/// A test scene's panel for what no product screen reaches: `tap SpareParts.Hold TYPE` puts that part where a
/// scene would hold it. A screen is pushed from its prefab onto the screen stack on top; any other script joins
/// the persistent object with the server and the user, as CloudUser's RequireComponent(Server) asks.
/// </summary>
public class SpareParts : MonoBehaviour
{
    public void Hold(string typeName)
    {
        System.Type type = typeof(UIState).Assembly.GetType(typeName);
        if (typeof(UIState).IsAssignableFrom(type))
        {
            UIManager.ManagerInstance.Push((UIState)Engine.Template(type));
        }
        else
        {
            Server.Instance.gameObject.AddComponent(type);
        }
    }
}
