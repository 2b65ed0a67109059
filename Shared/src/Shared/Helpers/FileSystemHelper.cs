/*
 * Resolves the app-data path of the database file. It first renames a legacy-named file along with
 * its -shm and -wal companions, and otherwise copies a bundled package file into app data on first
 * run. GetDBPath blocks on the async package calls, so it runs synchronously on the caller's
 * thread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace Shared.Helpers;

public static class FileSystemHelper
{
    public static string GetDBPath()
    {
        string dbPath = "";
        var iOSDB = "db.sqlite";
        var filePath = FileSystem.Current.AppDataDirectory;
        var newdbPath = Path.Combine(filePath, iOSDB);

        var legacyPath = "j5.sqlite";
        var legacyDbPath = Path.Combine(filePath, legacyPath);
        if (File.Exists(legacyDbPath))
        {
            // File.Move throws when a file already exists at the destination, so having both the
            // legacy and the new file makes this call throw.
            MoveDbFileSet(legacyDbPath, newdbPath);
        }

        if (File.Exists(newdbPath)) return newdbPath;
        else if (FileSystem.Current.AppPackageFileExistsAsync(iOSDB).GetAwaiter().GetResult())
        {
            // The copy swallows its own exceptions, so the File.Exists check below decides
            // success; if no file appears, the method falls through to return dbPath unchanged.
            MoveAndroidAssetToAppDataDirectory(iOSDB, newdbPath).GetAwaiter().GetResult();
            if (File.Exists(newdbPath)) return newdbPath;
        }
        else
        {
            System.Diagnostics.Debug.WriteLine("d.sqlite intitial file not found. Check is file in Assets folder and you are NOT using custom AndroidManifestFile.");
            // The path is returned even though no file exists there yet.
            return newdbPath;
        }

        return dbPath;
    }

    public static async Task MoveAndroidAssetToAppDataDirectory(string fileName, string filePath)
    {

        try
        {
            // An existing target is left untouched, so a database already in app data is never
            // overwritten by the packaged copy.
            if (!File.Exists(filePath))
            {
                using (Stream inputStream = await FileSystem.Current.OpenAppPackageFileAsync(fileName))
                {
                    using (BinaryReader br = new BinaryReader(inputStream))
                    {
                        using (BinaryWriter bw = new BinaryWriter(new FileStream(filePath, FileMode.Create)))
                        {
                            // Copies in 2048-byte chunks until Read returns 0.
                            byte[] buffer = new byte[2048];
                            int length = 0;
                            while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                                bw.Write(buffer, 0, length);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine("Failed to copy initial file into appdata directory." + ex);
        }
    }

    private static void MoveDbFileSet(string oldPath, string newPath)
    {
        File.Move(oldPath, newPath);
        var oldPathShmFile = oldPath + "-shm";
        var newPathshmFile = newPath + "-shm";
        // Each companion is moved only when it exists and would not overwrite one already at the
        // new path.
        if (File.Exists(oldPathShmFile) && !File.Exists(newPathshmFile))
        {
            File.Move(oldPathShmFile, newPathshmFile);
        }
        var oldPathWalFile = oldPath + "-wal";
        var newPathWalFile = newPath + "-wal";
        if (File.Exists(oldPathWalFile) && !File.Exists(newPathWalFile))
        {
            File.Move(oldPathWalFile, newPathWalFile);
        }
    }
}
