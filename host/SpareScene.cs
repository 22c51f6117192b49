// What the scenes and the screen prefabs hold for the parts no product screen reaches (issue 11): only the values the
// code reads from a scene.
using UnityEngine;

public static class SpareScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
    }
}
