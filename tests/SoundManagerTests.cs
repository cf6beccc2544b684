using System;
using UnityEngine;
using Util.Sounds;
using Xunit;

namespace Util.Sounds.Tests
{
    /// <summary>
    /// Each test starts a SoundManager on its own GameObject, as a scene holds it, and destroys it
    /// after; SoundManager.Instance is process-wide, so these run one at a time.
    /// </summary>
    public class SoundManagerTests : IDisposable
    {
        private readonly GameObject gameObject = new GameObject("SoundManager");

        public void Dispose()
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        [Fact]
        public void PlayBGM_PlaysALoadedTrackAndAnotherReplacesIt()
        {
            gameObject.AddComponent<SoundManager>();
            SoundManager sound = SoundManager.Instance;

            sound.PlayBGM(BGM.titleBGM);
            Assert.True(sound.IsPlayBGM(BGM.titleBGM));
            Assert.True(sound.IsPlayBgm);

            sound.PlayBGM(BGM.MapBgm);
            Assert.True(sound.IsPlayBGM(BGM.MapBgm));
            Assert.False(sound.IsPlayBGM(BGM.titleBGM));
        }
    }
}
