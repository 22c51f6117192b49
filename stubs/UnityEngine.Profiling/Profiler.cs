// Stands in for UnityEngine.Profiling.Profiler: src/ only names the type (a using alias).
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
