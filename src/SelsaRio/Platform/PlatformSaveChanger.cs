/*
 * Gives callers one entry point for typed save files, backed by a StandaloneSaveFileSystem created
 * with the given folder name. Reads and writes are forwarded to it, and they return false or null
 * with a warning if no file system is set.
 */
using UnityEngine;
namespace SelsaRio.Platform
{
    public class PlatformSaveChanger
    {
        private IFileSystem fileSystem;

        public PlatformSaveChanger(string folderName = "DERU_SAVEGAMES")
        {
            fileSystem = new StandaloneSaveFileSystem(folderName);
        }
        /// <summary>
        /// Exceptions the file system throws, such as its UnauthorizedAccessException, pass through
        /// to the caller.
        /// </summary>
        public bool WriteFile<T>(string fileName, T data , bool usePersistentPath) where T : class
        {
            bool success = false;
            if (fileSystem != null)
            {
                success = fileSystem.WriteFile(fileName, data, usePersistentPath);
            }
            else
            {
                Debug.LogWarning("Got no fileSystem setup");
            }
            return success;
        }
        public T ReadFile<T>(string fileName, bool usePersistentPath) where T : class
        {
            T data = null;
            if (fileSystem != null)
            {
                data = fileSystem.ReadFile<T>(fileName, usePersistentPath);
            }
            else
            {
                Debug.LogWarning("Got no fileSystem setup");
            }
            return data;
        }
    }
}
