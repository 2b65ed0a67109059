/*
 * Plays MP3 files stored as Android app assets under "AudioFiles/" through one static MediaPlayer
 * shared by every instance, and raises audioFinished when a file finishes. Each Play overload
 * turns a name and a gender number into a file name through AudioFileHelper, then hands it to
 * PlayMp3. PlayMp3 runs on a pool thread: it stops any current player, opens the asset's file
 * descriptor and prepares the new player. CanPlayMp3 checks whether a file exists by listing the
 * asset folder it sits in.
 */
using Shared.PlatformSpecificInterfaces;
using System;
using Android.Media;
using System.Threading.Tasks;
using System.IO;
using System.Linq;

namespace Shared.Platforms.Android
{
	public class AudioPlayer : IAudioPlayer
	{

		/// <summary>
		/// Static, so starting a sound from any instance stops the one already playing.
		/// </summary>
		static MediaPlayer player;

		public AudioPlayer()
		{
		}
		
		
		public void Play(string fileName,int genderInt)
		{
            fileName = Helpers.AudioFileHelper.GetGenderedFileName(fileName, genderInt);
            PlayMp3(fileName);
        }

		public void Play(string fileName,int genderInt,string backupAudio)
		{
			Play(fileName,genderInt);
		}


		public void PlayEnglish(string text,int genderInt)
		{
			Task.Delay(100).ContinueWith(t => audioFinished?.Invoke(this, new EventArgs())); // no English voice here: it ends after a moment, as PlayMp3 ends
		}

		public event EventHandler<System.EventArgs>? audioFinished;


		public bool AudioFileExists(string fileName)
		{
			return CanPlayMp3(fileName);
		}

		

		public bool BothAudioFileExists(string fileName)
		{

			return false;
		}

	
		void PlayMp3(string path)
		{
			
			Task.Run(() =>
			{
				string p = "AudioFiles/" + path;

				try
				{
					// Stops the earlier sound before the shared field is replaced.
					player?.Stop();
					player = new MediaPlayer();
					
					var fd = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.Assets.OpenFd(p);
					// The asset descriptor can point into a larger packed file, so the offset and
					// length are passed along with it.
					player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
					player.Prepared += (s, e) =>
					{
						// Reads the shared field, which by then may hold a newer player or null.
						if (player != null)
							player.Start();
					};
					player.Completion += (s, e) =>
					{
						player = null;
						audioFinished?.Invoke(this, new EventArgs());
					};

					// Prepare loads the file synchronously, which is why the whole body runs
					// inside Task.Run.
					player.Prepare();
				}
				catch (Exception e)
				{
					// Failures such as a missing asset are only logged, so audioFinished is not
					// raised for them.
					Console.WriteLine(e.ToString());
				}


			});
		}

		bool CanPlayMp3(string path)
		{
			Console.WriteLine(path);

			string dir = "AudioFiles";
			string file = path;
			// Example: "greet/hi.mp3" lists "AudioFiles/greet" and looks for "hi.mp3"; a name with
			// no slash lists "AudioFiles" itself.
			int index = path.LastIndexOf("/");
			if (index > -1)
			{
				var dirName = path.Substring(0, index);
				dir = dir + "/" + dirName;
				if (path.Length > index + 1)
				{
					file = path.Substring(index + 1);
				}
			}

			string[] fileNames = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.Assets.List(dir);
			if (fileNames != null)
			{
				if (fileNames.ToList().Contains(file))
					return true;
			}
			return false;
		}

		public void Play(Model.SqlEntities.W w,int genderInt)
		{
			Play(w.AUDIOFILE, genderInt, w.KShow);
		}

		void IAudioPlayer.PlayMp3(string fileName)
		{
			PlayMp3(fileName);
        }

        public void PlayMp3WithLiteralPath(string filePath)
        {
        }
    }
}
