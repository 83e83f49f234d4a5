/*
 * Static helpers used across the game: analytics key names and a builder for the per-level event
 * payload, GameObject and LayerMask extension checks, float and vector truncation, timer and clock
 * formatting, and screenshot capture with file-path handling. The screenshot paths run through
 * GetExistingDirectory to make sure the folder exists, then GetScreenshotFilePath to build a
 * timestamped .png name, and then either ScreenCapture or the manual camera-render coroutine.
 * CurrentInstantScreenshot holds the most recent manual capture between calls. The child and
 * collider loops share the static counter tempI, and the timer formatter writes into the static
 * tempTimeSpan.
 */
using SelsaRio.Schlicht.Menu;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine.Events;
using System.Collections;

namespace SelsaRio.Schlicht
{
    public static class SchlichtStatics
    {
        #region Analytics

        //control event
        public static readonly string ANALYTICS_CE_LEVELSTATS = "LevelStats";
        public static readonly string ANALYTICS_CE_WORLDSTATS = "WorldStats";

        //event data
        public static readonly string ANALYTICS_ED_DEATHCOUNT = "Deaths";
        public static readonly string ANALYTICS_ED_DEATH_POS = "Death_Position";
        public static readonly string ANALYTICS_ED_LVL_PLAYTIME = "Playtime";
        /// <summary>
        /// Real world Name for analytics
        /// </summary>
        public static readonly string ANALYTICS_ED_WORLD_NAME = "WorldName";
        /// <summary>
        /// Real world Number for analytics
        /// </summary>
        public static readonly string ANALYTICS_ED_WORLD_NR = "WorldNr";
        /// <summary>
        /// Real Level Name for analytics
        /// </summary>
        public static readonly string ANALYTICS_ED_LVL_NAME = "LevelName";
        /// <summary>
        /// Real Level Number for analytics
        /// </summary>
        public static readonly string ANALYTICS_ED_LVL_NR = "LevelNr";

        //screen
        public static readonly string ANALYTICS_SCREEN_MAINMENU = "MainMenu";
        public static readonly string ANALYTICS_SCREEN_LVL = "InGame_Level";

        //player
        public static readonly string ANALYTICS_CE_PLAYER = "Player";
        public static readonly string ANALYTICS_ED_VEHICLE_HEALTH = "VehicleHealth";


        #endregion

        #region Timer Converter

        /// <summary>
        /// used to format Time in a UI Label: 12:10:967 M:S:mS
        /// </summary>
        public static string FORMAT_TIMER_2M_2S_3m = "{0:00}:{1:00}:{2:000}";

        /// <summary>
        /// used to format Time in a UI Label: 12:10 M:S
        /// </summary>
        public static string FORMAT_TIMER_0M_2S_2m = "{0:00}:{1:00}";

        /// <summary>
        /// used to format Time in a UI Label: 170:67 M:S
        /// </summary>
        public static string FORMAT_TIMER_0M_3S_2m = "{0:000}:{1:00}";

        /// <summary>
        /// used to format Time in a UI Label: 170.456 M:S
        /// </summary>
        public static string FORMAT_TIMER_0M_3S_3m = "{0:000}.{1:000}";

        /// <summary>
        /// A class-wide loop counter reused by the child search and both collider helpers instead
        /// of a local variable.
        /// </summary>
        private static int tempI;
        /// <summary>
        /// Scratch value written by GetChallengeTime on each call.
        /// </summary>
        private static TimeSpan tempTimeSpan;
        #endregion

        #region Keyboard Monitoring

        /// <summary>
        /// Extension that GetScreenshotFilePath puts on every screenshot name; SaveTextureToDisk
        /// writes PNG bytes to match.
        /// </summary>
        private static string extension = ".png";

        /// <summary>
        /// Used for filenames. Must be fileame and filesystem friendly.
        /// </summary>
        public static readonly string dateFormat = "yyyyMMddHHmmssffff";
        /// <summary>
        /// Used for GUI display, pretty formatting.
        /// </summary>
        public static readonly string timeOnlyFormat = "HH:mm ss :";

        /// <summary>
        /// Holds the latest texture from InstantScreenshotCoroutine until the next capture destroys
        /// it.
        /// </summary>
        public static Texture2D CurrentInstantScreenshot;
        #endregion

        #region Analytics

        //http://support.gameanalytics.com/hc/en-us/articles/115002899851-Unity-Event-tracking-based-on-the-Game-Analytics-SDK
        //http://support.gameanalytics.com/hc/en-us/articles/115002899731-Unity-Progression-Events

        public static Dictionary<string, object> GetCurrentBasicEventData(WorldOrder order)
        {
            // Dictionary.Add throws on a repeated key; the four keys here are distinct. Every
            // value is read from the WorldOrder for the current level at call time.
            Dictionary<string, object> basic = new Dictionary<string, object>();
            basic.Add(ANALYTICS_ED_WORLD_NR, order.GetCurrentWorldNumber());

            basic.Add(ANALYTICS_ED_WORLD_NAME, order.GetCurrentWorldName());

            basic.Add(ANALYTICS_ED_LVL_NR, order.GetCurrentLevelNumber());

            basic.Add(ANALYTICS_ED_LVL_NAME, order.GetCurrentLevelName());


            return basic;
        }
        #endregion
        /// <summary>
        /// Returns the first direct child whose name contains namePart anywhere; grandchildren are
        /// not searched and null means no match.
        /// </summary>
        public static GameObject GetChildWhichNameContains(this GameObject go, string namePart)
        {

            // string.Contains is case-sensitive, and an empty namePart matches, so it returns the
            // first child.
            for (tempI = 0; tempI < go.transform.childCount; tempI++)
            {
                if (go.transform.GetChild(tempI).name.Contains(namePart))
                {
                    return go.transform.GetChild(tempI).gameObject;
                }
            }

            return null;
        }

        public static void EnableColliders<T>(this GameObject go, bool enable) where T :Collider
        {
            // GetComponents searches only this object, not its children, and T narrows the result:
            // EnableColliders<BoxCollider> leaves sphere colliders untouched.
            var colliders = go.GetComponents<T>();
            for (tempI = 0; tempI < colliders.Length; tempI++)
            {
                colliders[tempI].enabled = enable;                
            }
        }
        public static void Enable2DColliders<T>(this GameObject go, bool enable) where T : Collider2D
        {
            var colliders = go.GetComponents<T>();
            for (tempI = 0; tempI < colliders.Length; tempI++)
            {
                colliders[tempI].enabled = enable;
            }
        }

        /// <summary>
        /// Both sides are single-bit masks, so the AND is non-zero only when go.layer equals layer;
        /// for example layer 8 on both sides gives 256 &amp; 256.
        /// </summary>
        public static bool IsInLayer(this GameObject go, int layer)
        {
            int objectLayerMask = (1 << go.layer);
            int tileLayerMask = (1 << layer);

            return (objectLayerMask & tileLayerMask) > 0;
        }

        /// <summary>
        /// Tests one bit of the mask: a value of 64 has only bit 6 set, so layer 6 returns true and
        /// layer 5 returns false.
        /// </summary>
        public static bool IsInLayerMask(this LayerMask mask, int layer)
        {
            return (mask.value & (1 << layer)) > 0;
        }
        public static bool IsInLayerMask(this LayerMask mask, GameObject go)
        {
            return (mask.value & (1 << go.layer)) > 0;
        }

        /// <summary>
        /// Keeps the red, green and blue values and replaces only alpha.
        /// </summary>
        public static Color GetColorAlpha(Color col, float alpha)
        {
            return new Color(col.r, col.g, col.b, alpha);
        }

        /// <summary>
        /// The int cast truncates toward zero instead of rounding, so -15.9368 with 2 digits gives
        /// -15.93, not -15.94.
        /// </summary>
        public static float GetRoundFloat(float number, int digits)
        {
            float mult = Mathf.Pow(10f, digits);

            //15.9368 => 1593.68 => 1593 => 15.93
            return (int)(number * mult) / mult;
        }

        /// <summary>
        /// Each axis is truncated on its own with the same digit count.
        /// </summary>
        public static Vector3 GetRoundVector3(Vector3 vector, int digits)
        {
            return new Vector3(GetRoundFloat(vector.x, digits), GetRoundFloat(vector.y, digits), GetRoundFloat(vector.z, digits));
        }

        #region Directory  and Screenshot
        public static string GetChallengeTime(string format, float milliseconds)
        {
            // The value is read as seconds by TimeSpan.FromSeconds: 75.5 becomes 1 minute, 15
            // seconds and 500 milliseconds.
            tempTimeSpan = TimeSpan.FromSeconds(Convert.ToDouble(milliseconds));

            // Only an exact match with FORMAT_TIMER_2M_2S_3m takes this branch, where 75.5 prints
            // "01:15:500"; minutes keep their sign, so -75.5 prints "-01:15:500".
            if (format == FORMAT_TIMER_2M_2S_3m)
            {
                return string.Format(format,
                                tempTimeSpan.Minutes,
                                Mathf.Abs(tempTimeSpan.Seconds),
                                Mathf.Abs(tempTimeSpan.Milliseconds));
            }
            else
            {
                // Other formats fold minutes into seconds: 75.5 with "{0:000}.{1:000}" gives
                // "075.500", and the two-digit ones show hundredths ("{0:00}:{1:00}" gives
                // "75:50"); hours are dropped in both branches.
                return string.Format(format,
                                Mathf.Abs(tempTimeSpan.Minutes * 60 + tempTimeSpan.Seconds),
                                Mathf.Abs(format.EndsWith("{1:00}") ? tempTimeSpan.Milliseconds / 10 : tempTimeSpan.Milliseconds));
            }
        }

        public static void CaptureScreen()
        {
            // A supersize of 1 captures at the current screen resolution.
            CaptureScreen(1);
        }

        public static void CaptureScreen(int superSize)
        {
            // A relative folder name; on non-mobile platforms GetExistingDirectory resolves it
            // against the working directory.
            string screenDir = GetExistingDirectory("Screenshots");

            // The empty prefix gives a name made of the product name, an underscore and the
            // timestamp.
            string name = GetScreenshotFilePath(screenDir, string.Empty);

            Debug.Log("Captured Screenshot @ " + name);
            // superSize multiplies the captured resolution, so 2 doubles both width and height.
            ScreenCapture.CaptureScreenshot(name, superSize);
        }



        public static string GetPersistentFilePath(string folder)
        {
            // Builds the folder under Unity's persistent data path; the directory exists once the
            // call returns.
            string filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + folder;
            return GetExistingDirectory(filePath);
        }

        public static string GetFileDataPath(string folder)
        {
            // Same as GetPersistentFilePath but rooted at Application.dataPath.
            string filePath = Application.dataPath + Path.DirectorySeparatorChar + folder;
            return GetExistingDirectory(filePath);
        }

        /// <summary>
        /// Makes sure the folder exists and returns its path: a full path on desktop, the given
        /// path unchanged on mobile. CreateDirectory also creates any missing parent folders.
        /// </summary>
        public static string GetExistingDirectory(string filePath)
        {
            if (!Application.isMobilePlatform)
            {
                // Path.GetFullPath turns a relative folder such as "Screenshots" into an absolute
                // path based on the current directory.
                filePath = Path.GetFullPath(filePath);
            }

            //Create ScreenShot-Folder and make sure it exists

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            return filePath;
        }

        /// <summary>
        /// With a product name of Game and a prefix of Boss, the result is the folder, a separator,
        /// then Game_Boss_, the 18-digit timestamp and .png.
        /// </summary>
        public static string GetScreenshotFilePath(string screenDir, string prefix)
        {
            //create
            string timeStamp = GetTimestamp(DateTime.Now);
            if (!string.IsNullOrEmpty(prefix))
            {
                // The underscore is added only when a prefix is given, so an empty prefix does not
                // leave a double underscore.
                prefix = prefix + "_";
            }
            string name = Application.productName + "_" + prefix + timeStamp + extension;
            string file = screenDir + Path.DirectorySeparatorChar + name;

            if (Path.HasExtension(file))
            {
                if (Path.GetExtension(file) != extension)
                {
                    file = Path.ChangeExtension(file, extension);
                }
            }
            else
            {
                if (!file.EndsWith(extension))
                {
                    file += extension;
                }
            }

            return file;
        }

        /// <summary>
        /// Capture an instant screenshot. Any currently attached camera that is enabled is used.
        /// More Info here: https://forum.unity3d.com/threads/how-ultimate-vehicle-builder-takes-screenshots.411086/
        /// </summary>
        /// <param name="cam">Camera who renders the image</param>
        /// <param name="filePrefix">Prefix for filename</param>
        /// <param name="saveToDisk">Also save it to disk</param>
        public static IEnumerator InstantScreenshotCoroutine(Camera cam = null, string filePrefix = "", bool saveToDisk = true, int width = -1, int height = -1)
        {
            // With no camera given, it looks up the GameObject named by
            // Bootstraper.Instance.LevelCamera; GameObject.Find returns null when none exists, and
            // GetComponent then throws.
            if (cam == null)
            {
                cam = GameObject.Find(Bootstraper.Instance.LevelCamera).GetComponent<Camera>();
            }
            // A width or height of -1 means the current screen size.
            if (width == -1)
            {
                width = Screen.width;
            }
            if (height == -1)
            {
                height = Screen.height;
            }
            Texture2D screenShot = new Texture2D(width, height);
            // Renders the camera once by hand, then waits for the end of the frame so ReadPixels
            // copies a finished image from the active render target.
            cam.Render();
            yield return new WaitForEndOfFrame();
            Rect screenRect = new Rect(0, 0, width, height);
            screenShot.ReadPixels(screenRect, 0, 0, false);
            // Apply uploads the pixels read into the texture to the GPU copy.
            screenShot.Apply();
            // Replaced on each capture; the earlier texture is destroyed.
            if (CurrentInstantScreenshot)
                UnityEngine.Object.Destroy(CurrentInstantScreenshot);
            CurrentInstantScreenshot = screenShot;

            // The texture is kept in CurrentInstantScreenshot whether or not a file is written.
            if (saveToDisk)
            {
                // The folder is created here before SaveTextureToDisk writes to it, because
                // File.WriteAllBytes does not create missing directories.
                string screenDir = GetExistingDirectory("Screenshots");

                string filePath = GetScreenshotFilePath(screenDir, filePrefix);

                SaveTextureToDisk(filePath, screenShot);

                Debug.Log("Instant Screenshot @ " + filePath);

            }
        }

        public static void SaveTextureToDisk(string filePath, Texture2D tex)
        {
            // EncodeToPNG makes the whole file in memory; WriteAllBytes replaces any existing file
            // at that path.
            byte[] bytes = tex.EncodeToPNG();
            File.WriteAllBytes(filePath, bytes);
        }

        public static void SaveTextToFile(string filePath, string text)
        {
            // Replaces any existing file with the given text.
            File.WriteAllText(filePath, text);
            Debug.Log("Saved Text to @ " + filePath);
        }

        #endregion
        #region DateTime

        /// <summary>
        /// Largest unit first with fixed widths, so the 18-digit stamps sort in time order as plain
        /// strings.
        /// </summary>
        public static string GetTimestamp(DateTime value)
        {
            // write and read keep milliseconds
            return value.ToString(dateFormat);
        }

        public static string GetTimeOnly(double millis)
        {
            // 65000 ms becomes 00:01:05, which timeOnlyFormat prints as "00:01 05 :".
            return GetTimeOnly(getTimeFromMilliseconds(millis));
        }

        /// <summary>
        /// Format a datetime as just the time portion.
        /// </summary>
        public static string GetTimeOnly(DateTime value)
        {
            // Only the time of day is printed with a 24-hour clock, so 25 hours of milliseconds
            // would print as "01:00 00 :".
            return value.ToString(timeOnlyFormat);
        }

        public static DateTime getTimeFromMilliseconds(double millis)
        {
            // The milliseconds are counted from midnight of day one, so the time of day is the
            // elapsed time: 65000 gives 00:01:05.
            return new DateTime().AddMilliseconds(millis);
        }
        #endregion
    }
}
