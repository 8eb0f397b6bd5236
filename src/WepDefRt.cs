using System;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;
using Landfall.TABS.AI.Components;
using Landfall.TABS.AI.Systems;
using Landfall.TABS.GameMode;
using TFBGames;
using Unity.Entities;

namespace TraversalWeapons
{
    // settings for a custom weapon made from an existing one
    public class wepdefstuf
    {
        // custom weapon name
        public string thingnaem;

        // local weapon id
        public int locidnum;

        // existing weapon to copy setup data from
        public string whatwepcloneme;


        // extra component type added to the weapon
        public Type extracompoo;

        /// <summary>
        /// Nullable, so leaving it unset can be told apart from any real color.
        /// </summary>
        public Color? muzcolrflash;

        public bool NoHit;

        public Type hitfxcompoo;

        public bool DamagesFriendlies;

        public bool fuzzimatchok;

        public bool NoDropArc;

        public bool nolaydownbs;

        public bool UsesGravity;
        // NaN means keep the copied weapon's value
        public float waitbetwnshots = float.NaN;
        public float howfarcanshoot = float.NaN;
        public float howhardowie = float.NaN;
        public float howfarlaunchem = float.NaN;
        /// <summary>
        /// Defaults to 1 rather than NaN, so unlike the fields above it has no
        /// keep-the-copied-value marker; the same holds for howbigparticls.
        /// </summary>
        public float howfastpewpew = 1f;
        // shot count, -1 means keep the copied weapon's count
        public int howmanyprojs = -1;
        public float howbigparticls = 1f;
    }

    /// <summary>
    /// Bullet counterpart of wepdefstuf: a new bullet built from an existing one.
    /// </summary>
    public class bulitdefstuf
    {
        // custom bullet name
        public string thingnaem;

        // local bullet id
        public int locidnum;

        // existing bullet to copy setup data from
        public string whatbulletcopyd;
    }

    public class MaterialSettings
    {
        public float howmetal;

        // diffuse color, dark grey by default
        public Color dadiffcolo = new Color(0.12f, 0.12f, 0.12f);

        // emission color
        public Color glowcolor = Color.black;

        // surface roughness
        public float howrough = 1f;
    }
}
