/*
 * Saves and loads objects as BinaryFormatter files inside a named folder, either relative to the
 * working directory or under Unity's persistent data path. WriteFile creates the folder when
 * needed and replaces the file. ReadFile returns null when the file is missing or cannot be read.
 * Both rethrow access errors and turn an IO sharing violation into UnauthorizedAccessException,
 * while logging and swallowing other failures. Reads go through SaveFileBinder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Settings;

namespace SelsaRio.Platform
{
    public class StandaloneSaveFileSystem : IFileSystem
    {
        private bool _saveDataInitialized;
        private string _folderName = string.Empty;
        private string _persistentDataPath = Application.persistentDataPath;


        public StandaloneSaveFileSystem(string folderName)
        {
            this._folderName = folderName;
            // Sets a process-wide variable read by Mono's serialization runtime; setting it in the
            // constructor puts it in place before the first formatter is built.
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

        public bool WriteFile<T>(string fileName, T data, bool usePersistentPath) where T : class
        {
            string folderPath = usePersistentPath ? System.IO.Path.Combine(_persistentDataPath, _folderName) : _folderName;
            try
            {
                // The relative folder is checked only until the first initialization, while a
                // persistent write checks its folder every time.
                if (!this._saveDataInitialized || usePersistentPath)
                {
                    this.InitSaveData(folderPath);
                }

                string completePath = Path.Combine(folderPath, fileName);
                // File.Create truncates an existing file, so a successful write replaces the
                // previous save.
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
                    // The low 16 bits of the HRESULT hold the Win32 error code. Code 32 is the one
                    // reported here as a sharing violation, and it is rethrown as
                    // UnauthorizedAccessException instead of returning false.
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

        public T ReadFile<T>(string fileName, bool usePersistentPath) where T : class
        {
            string folderPath = usePersistentPath ? System.IO.Path.Combine(_persistentDataPath, _folderName) : _folderName;
            T data = null;
            try
            {
                string completePath = Path.Combine(folderPath, fileName);
                // A missing file is not an error: data stays null and is returned.
                if (File.Exists(completePath))
                {
                    using (FileStream fs = File.OpenRead(completePath))
                    {
                        BinaryFormatter formatter = new BinaryFormatter { Binder = new SaveFileBinder() };
                        object deserialized = formatter.Deserialize(fs);
                        // An object that isn't already a T either makes ChangeType throw, which
                        // the general catch logs, or yields null from the cast; the caller gets
                        // null in both cases.
                        data = System.Convert.ChangeType(deserialized, typeof(T)) as T;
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

        /// <summary>
        /// Admits only the types the save files hold, so an edited save file can't make the
        /// formatter build an object of any other type.
        /// </summary>
        class SaveFileBinder : SerializationBinder
        {
            /// <summary>
            /// Nested generic types are listed because the formatter asks the binder about each
            /// type in the stored graph, not only the root.
            /// </summary>
            static readonly HashSet<Type> _saveTypes = new HashSet<Type>
            {
                typeof(LevelProgress), typeof(Dictionary<string, LevelState>), typeof(KeyValuePair<string, LevelState>), typeof(LevelState),
                typeof(Dictionary<string, PlayerMode>), typeof(KeyValuePair<string, PlayerMode>), typeof(PlayerMode),
                Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[System.String]"),
                typeof(Settings), typeof(LevelStats), typeof(List<LevelRun>), typeof(LevelRun)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the name and assembly stored in the stream. A type that isn't found or
                // isn't listed stops deserialization with a SerializationException, which ReadFile
                // logs and answers with null.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !_saveTypes.Contains(type))
                    throw new SerializationException("Not a save file type: " + typeName + ", " + assemblyName);
                return type;
            }
        }
    }
}
