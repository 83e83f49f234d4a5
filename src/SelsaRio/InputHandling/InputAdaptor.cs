using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Menu;
using System.IO;

namespace SelsaRio.InputHandling
{
    public abstract class InputAdaptor : MonoBehaviour
    {
        public string CurrentMapping;
        protected Schlicht.Mechanics.GameMechanicFacade _mechanicFacade;

        public List<PlayerDevice> PlayerDevices = new List<PlayerDevice>();

        #region Replay Variables

        public bool SaveReplay;
        public bool ReplayPlayModeActive;

        protected bool recordActions;
        public ReplayData CurrentRecordingReplay;
        private int _startFrameCount;
        protected uint _currentFrameCount;
        protected int _currentBuildNumber;

        protected string _currentLevelName = string.Empty;

        #region Properties
        public int TotalReplays
        {
            get
            {
                return GetReplayList().Count;
            }
        }
        #endregion
        #endregion

        #region Replay Methods
        #region Lifecycle

        protected virtual void Awake()
        {
        }

        protected virtual void OnDestroy()
        {
            Bootstraper.Instance.OnIngameSceneLoaded -= SetupReplayInfos;
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
            _platformDeviceChanger = Bootstraper.Instance.PlatformChanger;

            if (Application.isPlaying)
                Bootstraper.Instance.OnIngameSceneLoaded += SetupReplayInfos;

            CheckDeviceFound();
            _mechanicFacade = Bootstraper.Instance.MechanicFacade;
        }

        /// <summary>
        /// The replay frame counter only advances while SaveReplay is set. Otherwise it stays at
        /// the value from the last level load.
        /// </summary>
        private void Update()
        {
            if (SaveReplay)
            {
                // For example, a level loaded at Time.frameCount 500 gives frame 25 at frameCount
                // 525.
                _currentFrameCount = (uint)(Time.frameCount - _startFrameCount);
            }

            CheckInput();
        }

        #endregion

        /// <summary>
        /// This is called on each in-game scene load, so recorded frame numbers restart at 0 per
        /// level.
        /// </summary>
        private void SetupReplayInfos(string levelName, int buildNumber)
        {
            _currentLevelName = levelName;
            _currentBuildNumber = buildNumber;

            _startFrameCount = Time.frameCount;
            _currentFrameCount = 0;
        }

        /// <summary>
        /// CurrentRecordingReplay must be non-null. Recording is only switched on by
        /// StartTrackingReplay, which creates it.
        /// </summary>
        protected void RecordAction(byte playerNr, uint frameCount, GameActions action, Vector2 vector, float value)
        {
            CurrentRecordingReplay.Actions.Add(new GameActionValues() { PlayerNr = playerNr, FrameCount = frameCount, GameAction = action, StickValue = vector, ButtionValue = value });
        }

        #region load/save replays as JSON

        public void StartTrackingReplay(string replayName, byte world, byte level)
        {
            CurrentRecordingReplay = new ReplayData()
            {
                InputAdaptorType = this.GetType().Name,
                ReplayName = replayName,
                World = world,
                Level = level,
                ReplayStart = DateTime.Now.ToFileTime()
            };
            recordActions = true;
        }

        /// <summary>
        /// The JSON text file is always written. Outside the editor it is also zipped, and the text
        /// file is kept for GetReplayList.
        /// </summary>
        public void StopTrackingReplay(string playerMode, string gameMode)
        {
            if (CurrentRecordingReplay != null)
            {
                CurrentRecordingReplay.PlayerMode = playerMode;
                CurrentRecordingReplay.GameMode = gameMode;
                CurrentRecordingReplay.DeviceMappingMethod = CurrentMapping;
                string folderPath = GetReplayFolderPath();
                string pathToFile = SaveReplayAsJSON(folderPath, CurrentRecordingReplay);

                // the zip file is used to compress the txt/json file
                if (!Application.isEditor)
                    StartCoroutine(ZipReplay(folderPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(pathToFile) + ".zip", pathToFile, false));
                CurrentRecordingReplay = null;
            }
            recordActions = false;
        }

        private string SaveReplayAsJSON(string folderPath, ReplayData replay)
        {
            string replayAsJSON = JsonUtility.ToJson(replay, Application.isEditor);
            // ReplayStart is a file time, which keeps file names with the same ReplayName
            // distinct.
            string pathFile = folderPath + Path.DirectorySeparatorChar + replay.ReplayName + "_" + replay.ReplayStart + ".txt";
            File.WriteAllText(pathFile, replayAsJSON);

            return pathFile;
        }

        /// <summary>
        /// The parameter is a file path, not a folder. Read errors propagate, and parse errors are
        /// logged and then rethrown.
        /// </summary>
        public static ReplayData LoadReplayFromJSON(string filePath)
        {
            ReplayData data = null;
            string JSON = File.ReadAllText(filePath);
            try
            {
                data = JsonUtility.FromJson<ReplayData>(JSON);
            }
            catch (Exception ex)
            {
                Debug.LogError("LoadReplay folderPath: " + filePath + " Error: " + ex.Message);
                throw ex;
            }
            return data;
        }

        /// <summary>
        /// Every second this checks for the file and zips it once it exists. On a zip error the
        /// loop stops and the text file is kept.
        /// </summary>
        private IEnumerator ZipReplay(string zipFilePath, string filePath, bool replaceTextFile = true)
        {
            while (true)
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        ZipUtil.Zip(zipFilePath, new string[] { filePath });
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(this + " error on ZipFolder: " + ex);
                        break;
                    }
                    Debug.Log("Saved Zipfile @" + zipFilePath);
                    if (replaceTextFile)
                        File.Delete(filePath);
                    break;
                }

                yield return new WaitForSeconds(1);
            }
        }


        /// <summary>
        /// Unreadable replays are logged and skipped, so the result can hold fewer entries than
        /// TotalReplays.
        /// </summary>
        public static List<ReplayData> GetReplayListData()
        {
            List<string> replayList = GetReplayList();
            List<ReplayData> dataList = new List<ReplayData>();
            foreach (string replayPath in replayList)
            {
                try
                {
                    dataList.Add(LoadReplayFromJSON(replayPath));
                }
                catch (Exception ex)
                {
                    Debug.LogError("GetReplayListData error: " + ex.Message);
                }
            }
            return dataList;
        }

        /// <summary>
        /// Only .txt files are listed, so a zip counts only through the text file kept beside it.
        /// </summary>
        public static List<string> GetReplayList()
        {
            string folderPath = GetReplayFolderPath();
            List<string> filePathList = new List<string>();
            List<string> filePaths = Directory.GetFiles(folderPath).ToList();
            foreach (string path in filePaths)
            {
                if (Path.GetExtension(path) == ".txt")
                    filePathList.Add(path);
            }

            return filePathList;
        }

        public static string GetReplayFolderPath()
        {
            return GetExistingProjectFolder("Replays");
        }

        /// <summary>
        /// The folder is created if missing, so callers always get an existing directory under the
        /// current working directory.
        /// </summary>
        protected static string GetExistingProjectFolder(string folder)
        {
            string path = GetProjectPath();
            path = path + Path.DirectorySeparatorChar + folder;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        protected static string GetProjectPath()
        {
            string project = Path.GetFullPath(".");

            if (!Directory.Exists(project))
                Directory.CreateDirectory(project);
            return project;
        }

        #endregion

        #endregion

        #region input action methods

        protected abstract void CheckDeviceFound();
        protected abstract void CheckInput();

        #endregion

        #region platform specific inputs

        protected PlatformDeviceChanger _platformDeviceChanger;

        #endregion
    }
}
