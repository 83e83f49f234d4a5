// Stand-in for UnityEngine.Profiling: the scripts name the namespace but call nothing in it, so
// Profiler has no members here.
namespace UnityEngine.Profiling
{
    public static class Profiler { }
}
