// Stand-in for Android.Media.MediaPlayer (Android device API, absent here): "plays" by writing `[audio] <file>` to standard output.
using Java.IO;

namespace Android.Media
{
    public class MediaPlayer
    {
        FileDescriptor source;

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public void SetDataSource(FileDescriptor fd, long offset, long length)
        {
            source = fd;
        }

        public void Prepare()
        {
            if (source == null)
            {
                throw new InvalidOperationException("MediaPlayer.Prepare called before SetDataSource");
            }

            Prepared?.Invoke(this, EventArgs.Empty);
        }

        // Playback takes no time: the line is written, then Completion is raised so waiting callers go on.
        public void Start()
        {
            if (source == null)
            {
                return;
            }

            var missing = source.Exists ? "" : " (not in package)";
            global::System.Console.Out.WriteLine($"[audio] {source.AssetPath}{missing}");
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
        }
    }
}
