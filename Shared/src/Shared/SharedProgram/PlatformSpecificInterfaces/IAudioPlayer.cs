/*
 * Platform audio contract: play a named file by gender, optionally with a backup, a W word,
 * English text or MP3s; check that files exist; and raise audioFinished on completion.
 */
using Shared.Model.SqlEntities;
using System;

namespace Shared.PlatformSpecificInterfaces
{
    public interface IAudioPlayer
    {
        void Play(string fileName, int genderInt);
        void Play(string fileName, int genderInt, string backupAudio);
        void PlayEnglish(string text, int genderInt);
        void Play(W w, int genderInt);
        void PlayMp3(string fileName);
        void PlayMp3WithLiteralPath(string filePath);
        event EventHandler<EventArgs> audioFinished;
        bool AudioFileExists(string fileName);
        bool BothAudioFileExists(string fileName);
    }
}
