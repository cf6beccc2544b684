/*
 * Creates a GameObject, adds a SoundManager to it so that its Awake makes it
 * SoundManager.Instance, then drives background music and sound effects through play, pause,
 * resume, switch and stop. After each step it prints the manager's start-up load flags and play
 * flags.
 */
using System;
using UnityEngine;
using Util.Sounds;

namespace Example
{
    /// <summary>
    /// Does the engine's part, a GameObject holding the SoundManager as a scene would, then uses it
    /// as a game would.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // AddComponent runs Awake at once, so the next line already finds Instance set;
            // without this line Instance would still be null.
            new GameObject("SoundManager").AddComponent<SoundManager>();
            SoundManager sound = SoundManager.Instance;
            Print("start-up");
            sound.PlayBGM(BGM.titleBGM);
            sound.PlaySE(SE.bell07);
            Print("PlayBGM(titleBGM), PlaySE(bell07)");
            sound.PauseBGM();
            Print("PauseBGM()");
            sound.ResumBGM();
            Print("ResumBGM()");
            // Playing another track while one plays replaces it, so from here IsPlayBGM(titleBGM)
            // prints false and IsPlayBGM(MapBgm) true.
            sound.PlayBGM(BGM.MapBgm);
            Print("PlayBGM(MapBgm)");
            sound.StopBGM();
            sound.StopSE();
            Print("StopBGM(), StopSE()");
        }

        private static void Print(string step)
        {
            SoundManager sound = SoundManager.Instance;
            Console.WriteLine("{0}: loaded BGM {1}, SE {2}; IsPlayBGM(titleBGM) {3}, IsPlayBGM(MapBgm) {4}, "
                + "IsPlaySE(bell07) {5}, IsPlayBgm {6}, IsPlaySe {7}", step, sound.IsCompleteLoadStartBGM,
                sound.IsCompleteLoadStartSE, sound.IsPlayBGM(BGM.titleBGM), sound.IsPlayBGM(BGM.MapBgm),
                sound.IsPlaySE(SE.bell07), sound.IsPlayBgm, sound.IsPlaySe);
        }
    }
}
