// Stand-in for the ZipUtil plug-in: Zip writes a real zip archive (System.IO.Compression) holding
// each given file at its root under its file name, replacing an archive already at that path.
// A missing file throws, as the plug-in fails on one.
using System.IO;
using System.IO.Compression;

public static class ZipUtil
{
    public static void Zip(string zipFileOutputPath, params string[] files)
    {
        foreach (var file in files)
            if (!File.Exists(file)) throw new FileNotFoundException("ZipUtil: no file to zip at " + file, file);
        using (var stream = new FileStream(zipFileOutputPath, FileMode.Create))
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            foreach (var file in files)
                archive.CreateEntryFromFile(file, Path.GetFileName(file));
        }
    }
}
