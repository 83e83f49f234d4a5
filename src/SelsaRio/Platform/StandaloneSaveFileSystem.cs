using System;
using System.IO;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;

namespace SelsaRio.Platform
{
    public class StandaloneSaveFileSystem : IFileSystem
    {
        private bool _saveDataInitialized;
        private string _folderName = string.Empty;
        private string _presistentDataPath = Application.persistentDataPath;


        public StandaloneSaveFileSystem(string folderName)
        {
            this._folderName = folderName;
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }

        public void InitSaveData(string folderName)
        {
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            this._saveDataInitialized = true;
        }

        public bool WriteFile<T>(string fileName, T data, bool usePersitentPath) where T : class
        {
            string folderPath = usePersitentPath ? System.IO.Path.Combine(_presistentDataPath, _folderName) : _folderName;
            try
            {
                if (!this._saveDataInitialized || usePersitentPath)
                {
                    this.InitSaveData(folderPath);
                }

                string completePath = Path.Combine(folderPath, fileName);
                using (Stream stream = File.Create(completePath))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, data);
                    stream.Close();
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                Debug.LogWarning("StandaloneSaveFileSystem WriteFile " + fileName + " folderPath: " + folderPath);
                throw uae;
            }
            catch (Exception e)
            {
                if (e is System.IO.IOException)
                {
                    int hr = Marshal.GetHRForException(e);
                    if ((hr & 65535) == 32)
                    {
                        Debug.LogWarning("StandaloneSaveFileSystem SharingViolation WriteFile " + fileName + " folderPath: " + folderPath);
                        throw new UnauthorizedAccessException("SharingViolation", e);
                    }
                }
                Debug.LogError("StandaloneSaveFileSystem WriteFile " + fileName + " folderPath: " + folderPath + " Error " + e + " msg: " + e.Message+" stacktrace: "+e.StackTrace);
                return false;
            }
            return true;
        }

        public T ReadFile<T>(string fileName, bool usePersitentPath) where T : class
        {
            string folderPath = usePersitentPath ? System.IO.Path.Combine(_presistentDataPath, _folderName) : _folderName;
            T data = null;
            try
            {
                string completePath = Path.Combine(folderPath, fileName);
                if (File.Exists(completePath))
                {
                    using (FileStream fs = File.OpenRead(completePath))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        object obj = formatter.Deserialize(fs);
                        data = System.Convert.ChangeType(obj, typeof(T)) as T;
                        fs.Close();
                    }
                }
             
            }
            catch (UnauthorizedAccessException uae)
            {
                Debug.LogWarning("StandaloneSaveFileSystem ReadFile " + fileName + " folderPath: " + folderPath);
                throw uae;
            }
            catch (Exception e)
            {
                if (e is System.IO.IOException)
                {
                    int hr = Marshal.GetHRForException(e);
                    if ((hr & 65535) == 32)
                    {
                        Debug.LogWarning("StandaloneSaveFileSystem SharingViolation ReadFile " + fileName + " folderPath: " + folderPath);
                        throw new UnauthorizedAccessException("SharingViolation",e);
                    }
                }
                Debug.LogError("StandaloneSaveFileSystem ReadFile " + fileName + " folderPath: " + folderPath + " Error " + e + " msg: "+e.Message + " stacktrace: " + e.StackTrace);
            }
            return data;
        }

    }
}
