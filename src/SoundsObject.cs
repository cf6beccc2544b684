/*
 * Asset listing clips that SoundManager registers by parsing each clip's name.
 */
using UnityEngine;

namespace Util.Sounds
{
    public class SoundsObject : ScriptableObject
    {
        public AudioClip[] Sounds;
    }
}
