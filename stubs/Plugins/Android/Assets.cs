// Stand-in for Android's Activity/AssetManager/AssetFileDescriptor (Android device API, absent here): assets are the packaged files under HostSettings.PackageDirectory.
using Android.App;
using Android.Content.Res;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.ApplicationModel
{
    // Android-only member of MAUI's Platform class; it lives here because its type is an Android Activity.
    public static partial class Platform
    {
        public static Activity CurrentActivity { get; private set; } = new Activity();
    }
}

namespace Android.App
{
    public partial class Activity
    {
        public AssetManager Assets { get; } = new AssetManager();

        // Android hands the phone's back button to the activity; MAUI's activity pops the page on top.
        public virtual void OnBackPressed()
        {
            Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopAsync(false);
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        static string FullPath(string assetPath)
        {
            return Path.Combine(HostSettings.PackageDirectory, assetPath.Replace('/', Path.DirectorySeparatorChar));
        }

        // Android throws FileNotFoundException for a missing asset; here the descriptor is still handed out
        // (the package carries no audio), and the player says the file is not in the package.
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var fullPath = FullPath(fileName);
            var exists = File.Exists(fullPath);
            var length = exists ? new FileInfo(fullPath).Length : -1;
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(fileName, exists), 0, length);
        }

        // Names (not paths) of the files and folders in an asset folder; empty when it does not exist.
        public string[] List(string path)
        {
            var fullPath = FullPath(path);
            if (!Directory.Exists(fullPath))
            {
                return new string[0];
            }

            return Directory.EnumerateFileSystemEntries(fullPath)
                .Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToArray();
        }
    }

    public class AssetFileDescriptor
    {
        public AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long startOffset, long length)
        {
            FileDescriptor = fileDescriptor;
            StartOffset = startOffset;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset { get; }

        public long Length { get; }
    }
}

namespace Java.IO
{
    public class FileDescriptor
    {
        internal FileDescriptor(string assetPath, bool exists)
        {
            AssetPath = assetPath;
            Exists = exists;
        }

        internal string AssetPath { get; }

        internal bool Exists { get; }
    }
}
