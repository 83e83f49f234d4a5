// Stand-in for UnityEngine.Assertions: the scripts name the namespace but call nothing in it, so
// Assert has no members here.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
