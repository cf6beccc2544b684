/*
 * Names the music tracks; each member's name doubles as its clip's resource name.
 */
using UnityEngine;

namespace Util.Sounds
{
    public enum BGM
    {
        ClearBGM,
        MapBgm,
        titleBGM
    }
}
