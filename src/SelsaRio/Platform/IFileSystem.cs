namespace SelsaRio.Platform
{
    public interface IFileSystem
    {
        /// <summary>
        /// WriteFile reports success as a bool; T must be a reference type, and usePersitentPath
        /// chooses the base path.
        /// </summary>
        bool WriteFile<T>(string fileName, T file, bool usePersitentPath) where T : class;
        T ReadFile<T>(string fileName, bool usePersitentPath) where T : class;
    }
}
