/*
 * Plays background music through one looping AudioSource and sound effects through one AudioSource
 * per loaded effect. Clips are loaded asynchronously from Resources one enum member at a time,
 * from a list, or from a SoundsObject asset whose clip names are parsed into enum members.
 * Initialize takes the music source and starts the two startup loads, raising
 * IsCompleteLoadStartBGM and IsCompleteLoadStartSE when they end. PlayBGM and PlaySE throw
 * ArgumentException unless the clip is already in bgmDict or seDict. The current track is
 * identified by comparing the music clip's name with the enum member's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Util.Sounds
{
    /// <summary>
    /// Guarantees the music source exists when Initialize fetches it.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class SoundManager : Util.Singleton.SingletonMonoBehaviour<SoundManager>
    {
        #region MemberVariables

        /// <summary>
        /// The single source shared by all music, so only one track sounds at a time and tracks
        /// change by swapping its clip.
        /// </summary>
        private AudioSource bgmSource;
        private const string BGMDir = "Sounds/BGM/";
        /// <summary>
        /// Set by both PauseBGM overloads and cleared by PlayBGM and ResumBGM, so ResumBGM acts
        /// only after a pause.
        /// </summary>
        private bool IsPause;

        /// <summary>
        /// The inspector value reaches bgmSource only when BGMVolume is set or PlayBGM runs;
        /// FormerlySerializedAs lets data saved under the key BGMVolume load into this field.
        /// </summary>
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("BGMVolume")]
        private float _BGMVolume = 1f;
        [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("SEVolume")]
        private float _SEVolume = 1f;
        /// <summary>
        /// Maps a member to its loaded clip; PlayBGM checks for the key before playing.
        /// </summary>
        private readonly Dictionary<BGM, AudioClip> bgmDict 
            = new Dictionary<BGM, AudioClip>();
        /// <summary>
        /// Each effect owns its own AudioSource on this GameObject, so different effects can
        /// overlap while one effect cannot overlap itself.
        /// </summary>
        private readonly Dictionary<SE, AudioSource> seDict 
            = new Dictionary<SE, AudioSource>();
        /// <summary>
        /// Resources path of a SoundsObject loaded in Initialize; an empty path skips the startup
        /// load and marks it complete at once.
        /// </summary>
        [SerializeField, Tooltip("開始時に読み込むBGMのSoundObjectsのパス")]
        private string startBGMPath = "ScriptableObjects/Sounds/BGM";
        [SerializeField, Tooltip("開始時に読み込むSEのSoundObjectsのパス")]
        private string startSEPath = "ScriptableObjects/Sounds/SE";
        private string SEDir = "Sounds/SE/";

        #endregion

        #region ProtectedMethod

        protected override void Initialize()
        {
            base.Initialize();
            
            // Fetched before any effect load adds its AudioSources to this GameObject, so none of
            // those added sources can be returned here.
            bgmSource = GetComponent<AudioSource>();
            bgmSource.playOnAwake = false;
            bgmSource.loop = true;

            if (string.IsNullOrEmpty(this.startBGMPath))
                this.IsCompleteLoadStartBGM = true;
            else
            {
                // The flag flips only inside the callback, so code waiting to play startup music
                // should poll IsCompleteLoadStartBGM. If the load finishes without yielding, the
                // flag can already be true when this call returns.
                this.LoadBGMAsync(this.startBGMPath, () =>
                {
                    this.IsCompleteLoadStartBGM = true;
                });
            }

            if (string.IsNullOrEmpty(this.startSEPath))
                this.IsCompleteLoadStartSE = true;
            else
            {
                this.LoadSEAsync(startSEPath, () =>
                {
                    this.IsCompleteLoadStartSE = true;
                });
            }
        }

        #endregion

        /// <summary>
        /// BGMが再生中かどうか
        /// </summary>
        public bool IsPlayBgm
        {
            get
            {
                return bgmSource.isPlaying;
            }
        }

        /// <summary>
        /// SEが再生中かどうか
        /// </summary>
        public bool IsPlaySe
        {
            get
            {
                // True as soon as any loaded effect is playing; false when none are loaded.
                foreach (SE se in seDict.Keys)
                {
                    if (IsPlaySE(se))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// BGMの音量
        /// </summary>
        public float BGMVolume
        {
            get
            {
                return _BGMVolume;
            }
            set
            {
                // Applied to the source at once, so a playing track changes volume immediately.
                bgmSource.volume = value;
                _BGMVolume = value;
            }
        }

        /// <summary>
        /// SEの音量
        /// </summary>
        public float SEVolume
        {
            get
            {
                return _SEVolume;
            }
            set
            {
                // Only effects playing right now get the new volume; the others pick it up because
                // PlaySE copies SEVolume each time it starts one.
                foreach (var entry in seDict)
                {
                    if (IsPlaySE(entry.Key))
                    {
                        entry.Value.volume = value;
                    }
                }
                _SEVolume = value;
            }
        }

        /// <summary>
        /// Stays false until the startup load started in Initialize ends.
        /// </summary>
        public bool IsCompleteLoadStartBGM { get; private set; }

        public bool IsCompleteLoadStartSE { get; private set; }

        /// <summary>
        /// SEの再生
        /// </summary>
        /// <param name="se">再生するファイル</param>
        /// <param name="loop">リピート再生するかどうか</param>
        /// <param name="delay">再生するまでの遅延時間</param>
        public void PlaySE(SE se, bool loop = false, float delay = 0f, bool restart = false)
        {
            if (!seDict.ContainsKey(se))
            {
                throw new ArgumentException(string.Format("SE file [{0}] is not found.", se));
            }
            // Without restart, a call for an effect that is still playing does nothing, and its
            // loop and delay arguments are ignored. With restart, PlayDelayed starts the effect
            // again.
            if (restart || !IsPlaySE(se))
            {
                seDict[se].volume = SEVolume;
                seDict[se].loop = loop;
                // The delay is in seconds; for example, 0.5 starts the effect half a second after
                // this call.
                seDict[se].PlayDelayed(delay);
            }
        }

        /// <summary>
        /// BGMの再生
        /// </summary>
        public void PlayBGM(BGM bgm, bool restart = false)
        {
            if (!bgmDict.ContainsKey(bgm))
            {
                throw new ArgumentException(string.Format("BGM file [{0}] is not found.", bgm));
            }
            // Example: with MapBgm playing, PlayBGM(ClearBGM) finds IsPlayBGM false, and
            // StopBGM(ClearBGM) leaves the source alone because the clip name differs. The clip
            // swap below then replaces MapBgm. Calling PlayBGM(MapBgm) again without restart does
            // nothing.
            if (restart || !IsPlayBGM(bgm))
            {
                // Stops only when this same track is playing, which happens on a restart, and
                // clears the clip before it is reassigned.
                StopBGM(bgm);
                bgmSource.clip = bgmDict[bgm];
                bgmSource.volume = BGMVolume;
                bgmSource.Play();
                // Clearing the flag keeps a later ResumBGM from calling Play on this newly started
                // track.
                IsPause = false;
            }
        }

        public void StopBGM(bool pauseStopFlag = false)
        {
            // Tries every loaded track. At most the one whose name matches the current clip is
            // stopped, and once its clip is cleared the rest find nothing to stop.
            foreach(BGM bgm in bgmDict.Keys)
            {
                StopBGM(bgm, pauseStopFlag);
            }
        }

        /// <summary>
        /// BGMを止める
        /// </summary>
        public void StopBGM(BGM bgm, bool pauseStopFlag = false)
        {
            // A paused source reports isPlaying as false, so IsPlayBGM alone misses a paused
            // track; pauseStopFlag adds a match by clip name so a paused track can be stopped too.
            if (IsPlayBGM(bgm) || pauseStopFlag && bgmSource.clip != null && bgmSource.clip.name.Equals(bgm.ToString()))
            {
                bgmSource.Stop();
                bgmSource.clip = null;
            }
        }

        /// <summary>
        /// SEを止める
        /// </summary>
        public void StopSE()
        {
            foreach (SE se in seDict.Keys)
            {
                StopSE(se);
            }
        }
        /// <summary>
        /// SEを止める
        /// </summary>
        public void StopSE(SE se)
        {
            if (IsPlaySE(se))
            {
                seDict[se].Stop();
            }
        }

        /// <summary>
        /// BGMが再生中かどうか
        /// </summary>
        public bool IsPlayBGM(BGM bgm)
        {
            // Relies on clip names equalling member names. Clips come from BGMDir plus the member
            // name, or are keyed by parsing their own name, and Equals compares case-sensitively.
            return bgmSource.isPlaying && bgmSource.clip != null &&
                    bgmSource.clip.name.Equals(bgm.ToString());
        }

        /// <summary>
        /// SEが再生中かどうか
        /// </summary>
        public bool IsPlaySE(SE se)
        {
            // Checks the key first, so asking about an effect that was never loaded returns false
            // instead of throwing; StopSE relies on this.
            return seDict.ContainsKey(se) && seDict[se].isPlaying;
        }

        /// <summary>
        /// なんの楽曲か分からないがとりあえず一時停止させる
        /// </summary>
        public void PauseBGM()
        {

            // Pauses whatever track is playing; when nothing plays, the pause flag is left as it
            // was.
            if (bgmSource.isPlaying)
            {
                bgmSource.Pause();
                IsPause = true;
                return;
            }

        }

        /// <summary>
        /// 引数の楽曲だけ一時停止させるメソッド
        /// </summary>
        public void PauseBGM(BGM name)
        {
            // Pauses only when the named track is the one currently playing.
            if (IsPlayBGM(name))
            {
                bgmSource.Pause();
                IsPause = true;
                return;
            }
        }

        /// <summary>
        /// ポーズ解除メソッド
        /// </summary>
        public void ResumBGM()
        {

            // Play is called only after a PauseBGM overload set the flag; otherwise the call does
            // nothing.
            if (this.IsPause)
            {
                bgmSource.Play();
                this.IsPause = false;
                return;
            }

        }

        /// <summary>
        /// BGMを読み込む
        /// </summary>
        public void LoadBGMAsync(BGM bgm, Action onComplete = null)
        {
            // The load runs as a coroutine on this component. onComplete fires once the clip is
            // stored, which may be frames later or, for a track already loaded, before this call
            // returns.
            StartCoroutine(loadBGMAsync(bgm, onComplete));
        }

        /// <summary>
        /// BGMを読み込む
        /// </summary>
        public void LoadBGMAsync(List<BGM> bgmList, Action onComplete = null)
        {
            StartCoroutine(loadBGMAsync(bgmList, onComplete));
        }

        /// <summary>
        /// BGMを読み込む
        /// 引数のsoundObjectに記録されている音声を登録する
        /// </summary>
        public void LoadBGMAsync(string soundsObjectPath, Action onComplete = null)
        {
            StartCoroutine(this.loadBGMAsync(soundsObjectPath, onComplete));
        }

        /// <summary>
        /// SEを読み込む
        /// </summary>
        public void LoadSEAsync(SE se, Action onComplete = null)
        {
            StartCoroutine(loadSEAsync(se, onComplete));
        }

        /// <summary>
        /// SEを読み込む
        /// </summary>
        public void LoadSEAsync(List<SE> seList, Action onComplete = null)
        {
            StartCoroutine(loadSEAsync(seList, onComplete));
        }

        /// <summary>
        /// SEを読み込む
        /// 引数のsoundObjectに記録されている音声を登録する
        /// </summary>
        public void LoadSEAsync(string soundsObjectPath, Action onComplete = null)
        {
            StartCoroutine(loadSEAsync(soundsObjectPath, onComplete));
        }

        /// <summary>
        /// 指定したBGMが読み込まれているか調べる
        /// </summary>
        public bool IsContainsBGM(BGM bgm)
        {
            return bgmDict.ContainsKey(bgm);
        }

        /// <summary>
        /// 指定したSEが読み込まれているか調べる
        /// </summary>
        public bool IsContainsSE(SE se)
        {
            return seDict.ContainsKey(se);
        }

        /// <summary>
        /// このGameObjectにAudioSourceを追加する
        /// AudioSourceはplayOnAwake=false、loop=falseにして返す
        /// </summary>
        private AudioSource createAudioSource(AudioClip clip)
        {
            // Every call adds a new component, which is why loadSEAsync checks the dictionary
            // again before creating one.
            AudioSource src = gameObject.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = false;
            src.clip = clip;
            return src;
        }

        /// <summary>
        /// Already loaded entries are skipped, so repeated loads of the same BGM are no-ops and
        /// still call onComplete; one loaded by another load meanwhile is set again.
        /// </summary>
        private IEnumerator loadBGMAsync(BGM bgm, Action onComplete = null)
        {
            if (!bgmDict.ContainsKey(bgm))
            {
                ResourceRequest request = Resources.LoadAsync<AudioClip>(BGMDir + bgm);
                // Polls once per frame until Resources finishes the request.
                while (!request.isDone) { yield return null; }
                // Indexer assignment rather than Add, so a key filled by an overlapping load is
                // overwritten instead of throwing.
                bgmDict[bgm] = (AudioClip)request.asset;
            }
            onComplete?.Invoke();
        }

        private IEnumerator loadBGMAsync(List<BGM> bgmList, Action onComplete = null)
        {
            foreach (BGM bgm in bgmList)
            {
                // Each track loads to completion before the next one starts, with the inner
                // callback left null. The outer onComplete runs once at the end, and at once for
                // an empty list.
                yield return loadBGMAsync(bgm);
            }
            onComplete?.Invoke();
        }

        /// <summary>
        /// Like the enum overloads, a clip already in the dictionary is set again, so overlapping
        /// loads still call onComplete.
        /// </summary>
        private IEnumerator loadBGMAsync(string soundsObjectPath, Action onComplete = null)
        {
            ResourceRequest request = Resources.LoadAsync<SoundsObject>(soundsObjectPath);
            while (!request.isDone) { yield return null; }
            // Every clip in the asset is registered under the member parsed from its name.
            // Enum.Parse throws for a name with no matching BGM member, which ends the coroutine
            // before onComplete while keeping clips already registered.
            foreach (AudioClip clip in (request.asset as SoundsObject).Sounds)
            {
                bgmDict[(BGM)Enum.Parse(typeof(BGM), clip.name)] = clip;
            }
            onComplete?.Invoke();
        }

        private IEnumerator loadSEAsync(SE se, Action onComplete = null)
        {
            if (!seDict.ContainsKey(se))
            {
                // The path is SEDir plus the member name, for example Sounds/SE/Clear for
                // SE.Clear.
                ResourceRequest request = Resources.LoadAsync<AudioClip>(SEDir + se);
                while (!request.isDone) { yield return null; }
                // Each new SE adds one AudioSource component to this GameObject that stays for its
                // lifetime; one loaded by another load meanwhile keeps its own.
                if (!seDict.ContainsKey(se))
                    seDict.Add(se, createAudioSource((AudioClip)request.asset));
            }
            onComplete?.Invoke();
        }

        private IEnumerator loadSEAsync(List<SE> seList, Action onComplete = null)
        {
            foreach(SE se in seList)
            {
                // Loads one effect at a time, like the BGM list overload, and calls onComplete
                // once after the last.
                yield return loadSEAsync(se);
            }
            onComplete?.Invoke();
        }

        private IEnumerator loadSEAsync(string soundsObjectPath, Action onComplete = null)
        {
            ResourceRequest request = Resources.LoadAsync<SoundsObject>(soundsObjectPath);
            while (!request.isDone) { yield return null; }
            foreach (AudioClip clip in (request.asset as SoundsObject).Sounds)
            {
                // Same rules as the BGM path: clip names must be SE members, or the coroutine
                // throws; an SE already loaded keeps its AudioSource.
                SE se = (SE)Enum.Parse(typeof(SE), clip.name);
                if (!seDict.ContainsKey(se))
                    seDict.Add(se, createAudioSource(clip));
            }
            onComplete?.Invoke();
        }
    }
}
