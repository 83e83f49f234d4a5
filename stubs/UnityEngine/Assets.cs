// Stand-in for UnityEngine's asset containers: TextAsset (text) and AssetBundle. Scenes are names
// only, so a bundle file here is plain text: the paths of the scenes it holds, one a line. A bundle
// is named after its file; a missing file gives null, as Unity does.
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public sealed class AssetBundle : Object
    {
        string[] m_ScenePaths;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var lines = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { name = Path.GetFileName(path), m_ScenePaths = lines };
        }

        /// <summary>The file is read at once; a coroutine that yields the request resumes on the next frame.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            request.m_Activate = () => request.assetBundle = LoadFromFile(path);
            request.Finish();
            return request;
        }

        public string[] GetAllScenePaths() => (string[])m_ScenePaths.Clone();
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}
