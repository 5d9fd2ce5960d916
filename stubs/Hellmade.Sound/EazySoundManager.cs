// Stand-in for the Hellmade.Sound plug-in (EazySoundManager), written from the game's calls. There
// is no sound device here: Play records that the audio plays.
using System.Collections.Generic;
using UnityEngine;

namespace Hellmade.Sound
{
    public class Audio
    {
        public AudioClip Clip;
        public bool IsPlaying;

        public void Play()
        {
            IsPlaying = true;
        }
    }

    public static class EazySoundManager
    {
        static List<Audio> audios = new List<Audio>();

        public static float GlobalVolume = 1;

        /// <summary>
        /// Returns the id that GetAudio takes.
        /// </summary>
        public static int PrepareSound(AudioClip clip)
        {
            audios.Add(new Audio { Clip = clip });
            return audios.Count - 1;
        }

        public static int PrepareMusic(AudioClip clip, float volume, bool loop, bool persist)
        {
            return PrepareSound(clip);
        }

        public static Audio GetAudio(int audioID)
        {
            return audios[audioID];
        }

        public static Audio GetAudio(AudioClip clip)
        {
            return audios.Find(a => a.Clip == clip);
        }
    }
}
