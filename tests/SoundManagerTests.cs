/*
 * Checks SoundManager through its public members and, where those don't reach, through its private
 * startBGMPath, startSEPath and seDict fields by reflection. Each test builds the manager on this
 * class's own GameObject, either with the shipped start-up paths (start) or with empty paths
 * written before Awake runs (startEmpty). Dispose destroys that object, and a destroyed object
 * compares equal to null, so the next test's Awake can claim Instance. The tests cover start-up
 * loading, the single-instance rule, loading by member, by list and by asset path, and play,
 * pause, resume, stop and volume on both channels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Util.Sounds.Tests
{
    /// <summary>
    /// Each test starts a SoundManager on its own GameObject, as a scene holds it, and destroys it
    /// after; SoundManager.Instance is process-wide, so these run one at a time.
    /// </summary>
    public class SoundManagerTests : IDisposable
    {
        /// <summary>
        /// Private instance fields, the only flags that reach startBGMPath, startSEPath and seDict.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh GameObject.
        /// </summary>
        private readonly GameObject gameObject = new GameObject("SoundManager");

        public void Dispose()
        {
            // Destroying the GameObject destroys its components too, so this test's manager now
            // compares equal to null and stops blocking the next one.
            UnityEngine.Object.Destroy(gameObject);
        }

        /// <summary>
        /// Starts with the shipped start-up assets, as the example does.
        /// </summary>
        private SoundManager start()
        {
            gameObject.AddComponent<SoundManager>();
            return SoundManager.Instance;
        }

        /// <summary>
        /// Starts with empty start-up paths, set as the engine sets inspector fields before Awake.
        /// </summary>
        private SoundManager startEmpty()
        {
            // While the object is inactive, AddComponent holds back Awake, which leaves room to
            // write the fields that start-up reads.
            gameObject.SetActive(false);
            SoundManager sound = gameObject.AddComponent<SoundManager>();
            typeof(SoundManager).GetField("startBGMPath", Private).SetValue(sound, "");
            typeof(SoundManager).GetField("startSEPath", Private).SetValue(sound, "");
            // Turning active runs the pending Awake, which now sees the two empty paths.
            gameObject.SetActive(true);
            return sound;
        }

        private static AudioSource seSource(SoundManager sound, SE se)
        {
            // seDict holds one AudioSource per key; indexing a key that was never loaded throws
            // KeyNotFoundException.
            object seDict = typeof(SoundManager).GetField("seDict", Private).GetValue(sound);
            return ((Dictionary<SE, AudioSource>)seDict)[se];
        }

        [Fact]
        public void StartUp_MakesTheLoopingBGMChannelAndLoadsTheStartAssets()
        {
            SoundManager sound = start();

            // GetComponent returns the first AudioSource on the object, which these tests treat as
            // the BGM channel.
            AudioSource bgmSource = gameObject.GetComponent<AudioSource>();
            Assert.True(bgmSource.loop);
            Assert.False(bgmSource.playOnAwake);
            Assert.True(sound.IsCompleteLoadStartBGM);
            Assert.True(sound.IsCompleteLoadStartSE);
            // Every enum value must come in with the shipped start-up assets, so adding a value
            // without a matching entry there fails this loop.
            foreach (BGM bgm in Enum.GetValues(typeof(BGM)))
            {
                Assert.True(sound.IsContainsBGM(bgm));
            }
            foreach (SE se in Enum.GetValues(typeof(SE)))
            {
                Assert.True(sound.IsContainsSE(se));
            }
        }

        [Fact]
        public void StartUp_EmptyPathsLoadNothingAndComplete()
        {
            SoundManager sound = startEmpty();

            Assert.True(sound.IsCompleteLoadStartBGM);
            Assert.True(sound.IsCompleteLoadStartSE);
            Assert.False(sound.IsContainsBGM(BGM.titleBGM));
            Assert.False(sound.IsContainsSE(SE.bell07));
        }

        [Fact]
        public void Instance_IsTheFirstAndASecondNeitherTakesOverNorInitializes()
        {
            SoundManager first = start();
            GameObject other = new GameObject("Other");
            try
            {
                // This Awake sees Instance already set and destroys only this component, so
                // Initialize never runs on it.
                SoundManager second = other.AddComponent<SoundManager>();

                Assert.Same(first, SoundManager.Instance);
                Assert.False(second.IsCompleteLoadStartBGM);
                // Uses == rather than Assert.Null, since only the overloaded operator counts a
                // destroyed object as null.
                Assert.True(second == null);
            }
            finally
            {
                // Done in finally so that a failed assertion leaves no extra GameObject behind.
                UnityEngine.Object.Destroy(other);
            }
        }

        [Fact]
        public void LoadAsync_ByMemberAndListSkipsLoadedMembersAndCallsOnComplete()
        {
            SoundManager sound = startEmpty();
            int completed = 0;

            // With empty start-up paths nothing is loaded yet, so these two single loads are the
            // only source of ClearBGM and bell07.
            sound.LoadBGMAsync(BGM.ClearBGM, () => completed++);
            sound.LoadSEAsync(SE.bell07, () => completed++);
            Assert.True(sound.IsContainsBGM(BGM.ClearBGM));
            Assert.True(sound.IsContainsSE(SE.bell07));
            // Loading one value leaves the others unloaded.
            Assert.False(sound.IsContainsBGM(BGM.MapBgm));
            Assert.False(sound.IsContainsSE(SE.pi18));

            // ClearBGM and bell07 are already loaded, so the lists add only MapBgm and pi18;
            // completed counts one call per request, 1 + 1 + 1 + 1 = 4, not one per value.
            sound.LoadBGMAsync(new List<BGM> { BGM.ClearBGM, BGM.MapBgm }, () => completed++);
            sound.LoadSEAsync(new List<SE> { SE.bell07, SE.pi18 }, () => completed++);
            Assert.True(sound.IsContainsBGM(BGM.MapBgm));
            Assert.True(sound.IsContainsSE(SE.pi18));
            Assert.Equal(4, completed);

            // Each SE has its own AudioSource, so two different SEs play at once.
            sound.PlaySE(SE.bell07);
            sound.PlaySE(SE.pi18);
            Assert.True(sound.IsPlaySE(SE.bell07));
            Assert.True(sound.IsPlaySE(SE.pi18));
        }

        [Fact]
        public void LoadAsync_BySoundsObjectPathKeepsALoadedClipAndCallsOnComplete()
        {
            SoundManager sound = start();
            // Captured before reloading so that the test can check the same AudioSource object
            // survives.
            AudioSource bell07 = seSource(sound, SE.bell07);
            int completed = 0;

            // Reloading by asset path must still call onComplete once per call and keep an already
            // loaded SE's AudioSource rather than replace it.
            sound.LoadBGMAsync("ScriptableObjects/Sounds/BGM", () => completed++);
            sound.LoadSEAsync("ScriptableObjects/Sounds/SE", () => completed++);
            Assert.Equal(2, completed);
            Assert.Same(bell07, seSource(sound, SE.bell07));
        }

        [Fact]
        public void Play_AMemberNotLoadedThrows()
        {
            SoundManager sound = startEmpty();

            // A value that was never loaded throws ArgumentException instead of playing nothing.
            Assert.Throws<ArgumentException>(() => sound.PlayBGM(BGM.titleBGM));
            Assert.Throws<ArgumentException>(() => sound.PlaySE(SE.bell07));
        }

        [Fact]
        public void PlayBGM_PlaysALoadedTrackAndAnotherReplacesIt()
        {
            SoundManager sound = start();

            sound.PlayBGM(BGM.titleBGM);
            Assert.True(sound.IsPlayBGM(BGM.titleBGM));
            Assert.True(sound.IsPlayBgm);

            sound.PlayBGM(BGM.MapBgm);
            Assert.True(sound.IsPlayBGM(BGM.MapBgm));
            Assert.False(sound.IsPlayBGM(BGM.titleBGM));
        }

        [Fact]
        public void StopBGM_StopsAllOrOnlyThatTrackAndClearsAPausedOneWithTheFlag()
        {
            SoundManager sound = start();

            sound.PlayBGM(BGM.titleBGM);
            // Stopping a track that isn't the current one leaves the current one playing.
            sound.StopBGM(BGM.MapBgm);
            Assert.True(sound.IsPlayBGM(BGM.titleBGM));
            sound.StopBGM(BGM.titleBGM);
            Assert.False(sound.IsPlayBgm);

            sound.PlayBGM(BGM.MapBgm);
            sound.StopBGM();
            Assert.False(sound.IsPlayBgm);

            sound.PlayBGM(BGM.titleBGM);
            sound.PauseBGM();
            // A plain StopBGM after a pause keeps the paused track, so the ResumBGM below brings
            // it back.
            sound.StopBGM();
            sound.ResumBGM();
            Assert.True(sound.IsPlayBGM(BGM.titleBGM));

            sound.PauseBGM();
            // StopBGM(true) also clears the paused state, so the following ResumBGM has nothing to
            // resume.
            sound.StopBGM(true);
            sound.ResumBGM();
            Assert.False(sound.IsPlayBgm);
        }

        [Fact]
        public void PauseBGM_PausesWhatPlaysAndResumBGMResumesOnlyAfterAPause()
        {
            SoundManager sound = start();

            sound.PlayBGM(BGM.titleBGM);
            sound.PauseBGM(BGM.titleBGM);
            Assert.False(sound.IsPlayBgm);
            sound.ResumBGM();
            Assert.True(sound.IsPlayBGM(BGM.titleBGM));

            sound.PauseBGM();
            Assert.False(sound.IsPlayBgm);
            sound.ResumBGM();
            Assert.True(sound.IsPlayBGM(BGM.titleBGM));

            // Pausing a track that isn't playing is ignored.
            sound.PauseBGM(BGM.MapBgm);
            Assert.True(sound.IsPlayBGM(BGM.titleBGM));
            // Stopping the channel directly, with no PauseBGM, leaves no pause on record, so
            // ResumBGM keeps it silent.
            gameObject.GetComponent<AudioSource>().Stop();
            sound.ResumBGM();
            Assert.False(sound.IsPlayBgm);
        }

        [Fact]
        public void PlaySE_SetsLoopAndLeavesAPlayingSEAloneUnlessRestarted()
        {
            SoundManager sound = start();
            Assert.False(sound.IsPlaySe);

            // loop: true sets loop on this SE's own AudioSource.
            sound.PlaySE(SE.clap04_loop, loop: true);
            Assert.True(sound.IsPlaySE(SE.clap04_loop));
            Assert.True(sound.IsPlaySe);
            Assert.True(seSource(sound, SE.clap04_loop).loop);

            // A second PlaySE while it plays leaves it and its loop setting alone; restart: true
            // plays it again with loop back to false.
            sound.PlaySE(SE.clap04_loop);
            Assert.True(seSource(sound, SE.clap04_loop).loop);
            sound.PlaySE(SE.clap04_loop, restart: true);
            Assert.False(seSource(sound, SE.clap04_loop).loop);
        }

        [Fact]
        public void StopSE_StopsAllOrOnlyThatSE()
        {
            SoundManager sound = start();
            sound.PlaySE(SE.bell07);
            sound.PlaySE(SE.pi18);

            sound.StopSE(SE.bell07);
            Assert.False(sound.IsPlaySE(SE.bell07));
            Assert.True(sound.IsPlaySE(SE.pi18));

            sound.StopSE();
            Assert.False(sound.IsPlaySe);
        }

        [Fact]
        public void Volumes_ReachTheBGMChannelAndTheSEsPlayingNowOrNext()
        {
            SoundManager sound = start();

            // BGMVolume is written straight to the BGM channel's AudioSource.
            sound.BGMVolume = 0.5f;
            Assert.Equal(0.5f, gameObject.GetComponent<AudioSource>().volume);

            sound.PlaySE(SE.bell07);
            // SEVolume reaches sources that are playing now (bell07) but not idle ones (pi18 stays
            // at 1), and PlaySE applies it when pi18 starts.
            sound.SEVolume = 0.3f;
            Assert.Equal(0.3f, seSource(sound, SE.bell07).volume);
            Assert.Equal(1f, seSource(sound, SE.pi18).volume);
            sound.PlaySE(SE.pi18);
            Assert.Equal(0.3f, seSource(sound, SE.pi18).volume);
        }
    }
}
