/*
 * Names the sound effects; each member's name must match its clip's resource name.
 */
using UnityEngine;

namespace Util.Sounds
{
    public enum SE
    {
        AtherGameOver,
        bell07,
        bom09,
        clap04_loop,
        Clear,
        crash25,
        fm004,
        fm010,
        pi18,
        Scroll
    }
}
