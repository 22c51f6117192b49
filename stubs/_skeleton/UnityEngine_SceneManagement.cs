// Skeleton generated from shared/surface.md; replaced by working stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
namespace UnityEngine.SceneManagement
{

public class SceneManager
{
    public static Scene GetActiveScene() => throw null;
    public static void LoadScene(int sceneBuildIndex) { }
    public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => throw null;
}
public struct Scene
{
    public int buildIndex { get; set; }
}
}
