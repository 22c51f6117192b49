// What the scenes and the screen prefabs hold for the workout part (issue 9): only the values the
// code reads from a scene.
using UnityEngine;

public static class WorkoutScene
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
