/*
 * Loads Unity asset bundles from the StreamingAssets folder into three parallel lists: general,
 * story and challenge. BootstrapAssetBundles first sets PlatformPrefix and then either loads every
 * bundle synchronously or starts a coroutine that loads them one after another. The coroutine
 * loads the general list first, so GetBundle can then find the menu scene bundle and hand it to
 * Bootstraper.Instance before the story and challenge bundles are loaded. While that coroutine
 * runs, LoadingBundles is true, so other code can poll it. GetBundle looks up bundles by name only
 * in LoadedBundles.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SelsaRio.Schlicht.Menu
{
    public class AssetBundleLoader : MonoBehaviour
    {
        /// <summary>
        /// Chooses between the blocking LoadFromFile path and the coroutine path in
        /// BootstrapAssetBundles.
        /// </summary>
        public bool LoadAsync;

        /// <summary>
        /// Set only by the coroutine path, so it stays false when bundles are loaded synchronously.
        /// </summary>
        public bool LoadingBundles;

        [Header("Assetbundlefiles have to be in the StreaminAssets folder")]
        public List<string> AssetBundlesToLoad = new List<string>();
        /// <summary>
        /// Load failures add null entries, which GetBundle skips.
        /// </summary>
        public List<AssetBundle> LoadedBundles = new List<AssetBundle>();
        /// <summary>
        /// Story and challenge names and their loaded bundles are kept as separate list pairs, and
        /// GetBundle does not search them.
        /// </summary>
        public List<string> StoryBundlesToLoad = new List<string>();
        public List<AssetBundle> StoryAssetBundles = new List<AssetBundle>();
        public List<string> ChallengeBundlesToLoad = new List<string>();
        public List<AssetBundle> ChallengeAssetBundles = new List<AssetBundle>();

        public string PlatformPrefix;

        /// <summary>
        /// Bootstrap the assetbundle
        /// </summary>
        public void BootstrapAssetBundles()
        {
            // Runs before either load path, although every GetPath call shown passes usePrefix
            // false, so bundles come from the StreamingAssets root.
            LoadPlatformPrefix();

            if (LoadAsync)
            {
                StartCoroutine(LoadBundlesAsync());
            }
            else
            {
                foreach (var bundle in AssetBundlesToLoad)
                {
                    // LoadFromFile blocks until the bundle is read and returns null if it fails;
                    // the result is appended either way.
                    var path = GetPath(false, bundle);
                    LoadedBundles.Add(AssetBundle.LoadFromFile(path));
                }

                foreach (var bundle in StoryBundlesToLoad)
                {

                    var path = GetPath(false, bundle);

                    StoryAssetBundles.Add(AssetBundle.LoadFromFile(path));
                }

                foreach (var bundle in ChallengeBundlesToLoad)
                {
                    var path = GetPath(false, bundle);

                    ChallengeAssetBundles.Add(AssetBundle.LoadFromFile(path));
                }
            }
        }

        private void AssetBundleLoader_completed(AsyncOperation obj)
        {
        }

        private System.Collections.IEnumerator LoadBundlesAsync()
        {
            LoadingBundles = true;

            // Yielding on a nested StartCoroutine waits until that whole list has finished before
            // going on.
            yield return StartCoroutine(LoadBundlesAsync(AssetBundlesToLoad, LoadedBundles, false));

            // This lookup must follow the general load, because GetBundle searches only
            // LoadedBundles; an already assigned menu bundle is left in place.
            if (!string.IsNullOrEmpty(Bootstraper.Instance.MenuSceneAssetBundleName))
            {
                if (Bootstraper.Instance.MenuSceneAssetBundle == null)
                {
                    Bootstraper.Instance.MenuSceneAssetBundle = GetBundle(Bootstraper.Instance.MenuSceneAssetBundleName);
                }
            }

            yield return StartCoroutine(LoadBundlesAsync(StoryBundlesToLoad, StoryAssetBundles, false));

            yield return StartCoroutine(LoadBundlesAsync(ChallengeBundlesToLoad, ChallengeAssetBundles, false));


            // Cleared only after all three lists have been loaded.
            LoadingBundles = false;
        }

        /// <summary>
        /// Load the platfomr prefix
        /// </summary>
        private void LoadPlatformPrefix()
        {
            string path = "";

            // Editor and player share a folder name on macOS and Windows; any other platform
            // leaves the prefix empty.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    path = "StandaloneOSXUniversal";
                    break;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    path = "StandaloneWindows";
                    break;
                case RuntimePlatform.Switch:
                    path = "Switch";
                    break;
                case RuntimePlatform.LinuxPlayer:
                    path = "StandaloneLinuxUniversal";
                    break;
            }

            PlatformPrefix = path;
        }

        /// <summary>
        /// Returns the correct path for the assetbundle
        /// </summary>
        /// <param name="usePrefix"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private string GetPath(bool usePrefix, string file)
        {
            // With usePrefix true the path is StreamingAssets, then the platform folder, then the
            // file; with false the platform folder is left out.
            string path = Application.streamingAssetsPath + Path.DirectorySeparatorChar + PlatformPrefix + Path.DirectorySeparatorChar + file;

            if (usePrefix == false)
            {
                path = Application.streamingAssetsPath + Path.DirectorySeparatorChar + file;
            }

            return path;
        }

        /// <summary>
        /// Loads one name at a time and waits for each request, so entries are appended in name
        /// order and entry i matches name i when the list starts empty.
        /// </summary>
        private System.Collections.IEnumerator LoadBundlesAsync(List<string> bundlesToLoad, List<AssetBundle> bundleList, bool usePrefix = true)
        {
            foreach (var bundle in bundlesToLoad)
            {
                var path = GetPath(usePrefix, bundle);

                var request = AssetBundle.LoadFromFileAsync(path);
                yield return request;
                // assetBundle is null when the load failed, and that null is still added.
                bundleList.Add(request.assetBundle);
            }
            // Waits one more frame after the last bundle.
            yield return null;
        }

        /// <summary>
        /// Get the Assetbundle by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public AssetBundle GetBundle(string name)
        {
            // Linear search that returns the first matching bundle, or null when no loaded bundle
            // has that name.
            AssetBundle result = null;

            for (int i = 0; i < LoadedBundles.Count; i++)
            {
                if (LoadedBundles[i] != null && LoadedBundles[i].name == name)
                {
                    result = LoadedBundles[i];
                    break;
                }
            }

            return result;
        }
    }
}
