namespace SelsaRio.Platform
{
    public interface IFileSystem
    {
        /// <summary>
        /// WriteFile reports success as a bool; T must be a reference type, and usePersistentPath
        /// chooses the base path.
        /// </summary>
        bool WriteFile<T>(string fileName, T file, bool usePersistentPath) where T : class;
        T ReadFile<T>(string fileName, bool usePersistentPath) where T : class;
    }
}
