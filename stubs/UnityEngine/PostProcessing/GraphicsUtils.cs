// Stand-in for the post-processing stack's GraphicsUtils (namespace UnityEngine.PostProcessing):
// only Destroy, which MaterialFactory uses to free its materials.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null) Object.Destroy(obj);
        }
    }
}
