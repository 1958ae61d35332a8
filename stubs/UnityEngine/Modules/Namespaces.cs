// Stand-ins for UnityEngine.Assertions, UnityEngine.Profiling and UnityEngine.Experimental.PlayerLoop
// (Unity engine): src imports these namespaces and uses nothing from them; one small type each.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) throw new System.Exception("Assertion failed: " + message);
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Experimental.PlayerLoop
{
    public struct EarlyUpdate { }
}
