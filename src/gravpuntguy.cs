/*
 * Grabs an enemy unit with the gravity gun, floats it beside the shooter, then hurls it at the
 * nearest enemy of the shooter's team. grabdaguy validates the pair, attaches this component to
 * the victim and takes one of the gun's hold slots, which OnDestroy gives back. Start runs
 * grabholdthrow, which turns off gravity on the victim's rigs and steers them toward a bobbing
 * point for howlongweholdem seconds. It then drives the rigs along the throw direction while
 * damaging enemies they pass, and finishupnclean undoes every visual and physics change. The
 * static helpers for sound, enemy search and liveness are also used by gravpuntprop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TraversalWeapons
{
    public class gravpuntguy : MonoBehaviour
    {
        /// <summary>
        /// Filled in by grabdaguy in the same call as AddComponent, so they are set before Start
        /// runs the coroutine.
        /// </summary>
        public Landfall.TABS.Unit theshootr;
        public Landfall.TABS.Unit thevictm;
        public GravityGun thegun;

        /// <summary>
        /// Static tuning: unitlaunch is the speed forced onto a thrown unit's rigs, and
        /// gravpuntprop uses toyboxlaunch for props.
        /// </summary>
        public static float unitlaunch = 60f;
        public static float toyboxlaunch = 70f;

        /// <summary>
        /// Every use here goes through a null check, so a null clip only skips that sound.
        /// </summary>
        public static AudioClip thepickupsfx;
        public static AudioClip thethrowsfx;
        public static AudioClip theloopsfx;

        /// <summary>
        /// Hold length in seconds, shared with gravpuntprop and the gun's glow. The 3 s attack stop
        /// covers the 1.6 s hold plus most of the 1.2 s flight.
        /// </summary>
        public const float howlongweholdem = 1.6f;
        const float howlongnoattak = 3f;

        /// <summary>
        /// Taken from the victim's RigidbodyHolder; entries can become null, so every loop over it
        /// checks.
        /// </summary>
        private Rigidbody[] allthrigz;
        private GameObject glowlight;
        /// <summary>
        /// Enemies already struck during this throw; Add returns false for a repeat, so each unit
        /// is hit at most once.
        /// </summary>
        private HashSet<Landfall.TABS.Unit> unitzihit = new HashSet<Landfall.TABS.Unit>();
        private AudioSource theloopsrc;
        private UnitColorHandler colrhandlr;
        private GravityHandler gravhandlr;

        public static void grabdaguy(Landfall.TABS.Unit theshootr, Landfall.TABS.Unit thevictm, GravityGun thegun)
        {
            // Rejects missing or dead units, self-grabs, same-team victims, a victim that already
            // has this component, and a gun at its hold limit.
            if (guyisgone(theshootr) || guyisgone(thevictm) || theshootr == thevictm
           || theshootr.Team == thevictm.Team || thevictm.GetComponent<gravpuntguy>() != null
           || thegun.howmanyheld >= GravityGun.howmanyitcanbehold)
            {
                return;
            }
            gravpuntguy p = thevictm.gameObject.AddComponent<gravpuntguy>();
            p.theshootr = theshootr;
            p.thevictm = thevictm;
            p.thegun = thegun;
            // This slot is released in OnDestroy, so each attached component holds one slot for
            // its lifetime.
            thegun.howmanyheld++;
        }

        void OnDestroy()
        {
            // Unity's null check is false for a destroyed gun, so the count is then left alone.
            if (thegun != null)
            {
                thegun.howmanyheld--;
            }
        }

        /// <summary>
        /// Attaches a fully 3D source and starts it at once; it plays at full volume within 25
        /// units and stops fading beyond 250.
        /// </summary>
        public static AudioSource makeasrc(GameObject wherego, AudioClip theclip, bool doloop)
        {
            AudioSource src = wherego.AddComponent<AudioSource>();
            src.clip = theclip;
            src.loop = doloop;
            src.spatialBlend = 1f;
            src.minDistance = 25f;
            src.maxDistance = 250f;
            src.Play();
            return src;
        }

        public static void playonce(AudioClip theclip, Vector3 wherepos)
        {
            if (theclip == null)
            {
                return;
            }
            // A separate object keeps the sound at that spot and is destroyed half a second after
            // the clip ends, so a 2 s clip lives 2.5 s.
            GameObject g = new GameObject("gravgunsfx");
            g.transform.position = wherepos;
            makeasrc(g, theclip, false);
            Destroy(g, theclip.length + 0.5f);
        }

        /// <summary>
        /// Linear scan over all units from the TeamSystem, skipping skipguy, gone units and myteam.
        /// It keeps the smallest squared distance, which ranks the same as true distance without a
        /// square root, and returns null when no unit qualifies.
        /// </summary>
        public static Landfall.TABS.Unit findnearenemy(Vector3 frompos, Landfall.TABS.Team myteam, Landfall.TABS.Unit skipguy)
        {
            Landfall.TABS.Unit nearest = null;
            float howclose = float.MaxValue;
            List<Landfall.TABS.Unit> guyz = new List<Landfall.TABS.Unit>(
            Unity.Entities.World.Active.GetOrCreateManager<Landfall.TABS.AI.Systems.TeamSystem>().GetAllUnits());
            foreach (var aguy in guyz)
            {
                if (aguy == skipguy || guyisgone(aguy) || aguy.Team == myteam)
                {
                    continue;
                }
                float dis = (aguy.data.mainRig.position - frompos).sqrMagnitude;
                if (dis < howclose)
                {
                    howclose = dis;
                    nearest = aguy;
                }
            }
            return nearest;
        }

        void Start()
        {
            StartCoroutine(grabholdthrow());
        }

        /// <summary>
        /// A unit counts as gone if it or its data is missing, it is dead, or it has no main rig;
        /// callers check this before touching mainRig.
        /// </summary>
        public static bool guyisgone(Landfall.TABS.Unit someguy)
        {
            return someguy == null || someguy.data == null || someguy.data.Dead
            || someguy.data.mainRig == null;
        }

        void setallgravv(bool ongravv)
        {
            foreach (Rigidbody arig in allthrigz)
            {
                if (arig != null)
                {
                    arig.useGravity = ongravv;
                }
            }
        }

        IEnumerator grabholdthrow()
        {
            // Without a RigidbodyHolder there is nothing to steer, so the component removes itself
            // and OnDestroy returns the gun slot.
            RigidbodyHolder righoldr = thevictm.GetComponentInChildren<RigidbodyHolder>();
            if (righoldr == null || righoldr.AllRigs == null)
            {
                Destroy(this);
                yield break;
            }
            allthrigz = righoldr.AllRigs;

            // The team is cached so the throw can still tell allies from enemies if the shooter
            // dies mid-hold.
            Landfall.TABS.Team shootrteam = theshootr.Team;
            gravhandlr = thevictm.data.healthHandler.GetComponent<GravityHandler>();
            colrhandlr = thevictm.GetComponentInChildren<UnitColorHandler>();

            // The light is parented to the main rig so it follows the victim. The looping sound is
            // attached to it too, so destroying it in cleanup removes both.
            glowlight = new GameObject("gravgunorangeglow");
            glowlight.transform.SetParent(thevictm.data.mainRig.transform, false);
            Light theafterglow = glowlight.AddComponent<Light>();
            theafterglow.type = LightType.Point;
            theafterglow.color = new Color(1f, 0.5f, 0f);
            theafterglow.range = 8f;
            theafterglow.intensity = 3f;

            if (colrhandlr != null)
            {
                // The entry is named gravgunorange so finishupnclean can find it and remove it by
                // that name.
                colrhandlr.SetColor(new UnitColorInstance { colorName = "gravgunorange", color = new Color(1f, 0.5f, 0f), currentValue = 0.7f }, 0.7f);
            }
            if (gravhandlr != null)
            {
                gravhandlr.enabled = false;
            }

            if (theloopsfx != null)
            {
                theloopsrc = makeasrc(glowlight, theloopsfx, true);
            }
            playonce(thepickupsfx, thevictm.data.mainRig.position);

            if (thegun != null)
            {
                thegun.glowfor(howlongweholdem);
            }
            // A single weapon handler is used if present; otherwise a MultipleWeaponHandler in
            // children is tried, and if neither exists the victim's attacks are not paused.
            if (thevictm.data.weaponHandler != null)
            {
                thevictm.data.weaponHandler.StopAttacksFor(howlongnoattak);
            }
            else
            {
                MultipleWeaponHandler multiwepshandlr = thevictm.GetComponentInChildren<MultipleWeaponHandler>();
                if (multiwepshandlr != null)
                {
                    multiwepshandlr.StopAttacksFor(howlongnoattak);
                }
            }

            setallgravv(false);

            float howlongheld = 0f;
            // Fallback aim if the shooter is already gone; the loop keeps it updated with the last
            // valid hover direction.
            Vector3 whereucamefrom = thevictm.data.mainRig.transform.forward;

            // Runs once per physics step. Liveness is checked again after the yield because the
            // victim can die during the wait.
            while (howlongheld < howlongweholdem && !guyisgone(thevictm))
            {
                yield return new WaitForFixedUpdate();
                howlongheld += Time.fixedDeltaTime;

                if (guyisgone(thevictm))
                {
                    break;
                }
                thevictm.data.fallTime = 1f;

                Vector3 targetPos = thevictm.data.mainRig.position;
                if (!guyisgone(theshootr))
                {
                    // The hover spot is 3 units from the shooter on the flat line toward the
                    // victim, 0.5 up, bobbing by ±0.15 at 5 rad/s. If the two units are nearly
                    // stacked (squared distance under 0.0001), the shooter's facing gives
                    // Normalize a usable direction.
                    whereucamefrom = thevictm.data.mainRig.position - theshootr.data.mainRig.position;
                    whereucamefrom.y = 0f;
                    if (whereucamefrom.sqrMagnitude < 0.0001f)
                    {
                        whereucamefrom = theshootr.data.mainRig.transform.forward;
                        whereucamefrom.y = 0f;
                    }
                    whereucamefrom.Normalize();
                    targetPos = theshootr.data.mainRig.position
                            + whereucamefrom * 3f + Vector3.up
                              * (0.5f + Mathf.Sin(howlongheld * 5f) * 0.15f);
                }
                // Proportional steering with gain 6, capped at 45. A victim 4 units off gets 24
                // toward the spot, while 10 units off would be 60 and is clamped to 45. Each
                // non-kinematic rig moves 40% of the way to this velocity per step, and its spin
                // decays by 10%.
                Vector3 steervelo = Vector3.ClampMagnitude((targetPos - thevictm.data.mainRig.position) * 6f, 45f);

                foreach (Rigidbody arig in allthrigz)
                {
                    if (arig != null && !arig.isKinematic)
                    {
                        arig.velocity = Vector3.Lerp(arig.velocity, steervelo, 0.4f);
                        arig.angularVelocity *= 0.9f;
                    }
                }
            }

            // The throw happens only if the victim survived the hold; otherwise control goes
            // straight to cleanup.
            if (!guyisgone(thevictm))
            {
                if (theloopsrc != null)
                {
                    theloopsrc.Stop();
                }
                playonce(thethrowsfx, thevictm.data.mainRig.position);

                // Aims from the victim at the nearest enemy of the shooter's team, excluding the
                // victim. With no enemy found, it uses the flat hover direction.
                Landfall.TABS.Unit thetarget = findnearenemy(thevictm.data.mainRig.position, shootrteam, thevictm);
                Vector3 puntdirr = thetarget != null
                ? thetarget.data.mainRig.position - thevictm.data.mainRig.position : whereucamefrom;
                puntdirr.Normalize();

                float howlongflown = 0f;
                bool gravisbackon = false;

                // The flight lasts 1.2 s of physics steps. For the first 0.25 s, every rig is
                // forced to unitlaunch along the aim plus 2 upward, and gravity returns after 0.5
                // s.
                while (howlongflown < 1.2f && !guyisgone(thevictm))
                {
                    thevictm.data.fallTime = 1f;

                    if (howlongflown < 0.25f)
                    {
                        foreach (Rigidbody arig in allthrigz)
                        {
                            if (arig != null && !arig.isKinematic)
                            {
                                arig.velocity = puntdirr * unitlaunch + Vector3.up * 2f;
                            }
                        }
                    }

                    if (!gravisbackon && howlongflown > 0.5f)
                    {
                        setallgravv(true);
                        gravisbackon = true;
                    }

                    // Each enemy within 1.5 of the main rig is hit once. It takes 120 damage and a
                    // 25 velocity shove, the victim takes 80, and the victim's rigs halve their
                    // speed. During the first 0.25 s, the next step forces the launch speed again.
                    foreach (Collider collidre in Physics.OverlapSphere(thevictm.data.mainRig.position, 1.5f))
                    {
                        Landfall.TABS.Unit hitguy = collidre.transform.root.GetComponent<Landfall.TABS.Unit>();
                        if (hitguy == null || hitguy == thevictm || guyisgone(hitguy) || hitguy.Team == shootrteam
                        || !unitzihit.Add(hitguy))
                        {
                            continue;
                        }

                        hitguy.data.healthHandler.TakeDamage(120f, puntdirr, theshootr);
                        thevictm.data.healthHandler.TakeDamage(80f, -puntdirr, theshootr);
                        hitguy.data.mainRig.AddForce(puntdirr * 25f, ForceMode.VelocityChange);

                        foreach (Rigidbody arig in allthrigz)
                        {
                            if (arig != null && !arig.isKinematic)
                            {
                                arig.velocity *= 0.5f;
                            }
                        }
                    }

                    yield return new WaitForFixedUpdate();
                    howlongflown += Time.fixedDeltaTime;
                }
            }
            // Reached after a throw, after an aborted hold, or when the victim dies.
            finishupnclean();
        }

        /// <summary>
        /// Restores gravity and the gravity handler, strips the orange colour, destroys the light
        /// and sound, then removes the component, which frees the gun slot.
        /// </summary>
        void finishupnclean()
        {
            setallgravv(true);
            if (gravhandlr != null)
            {
                gravhandlr.enabled = true;
            }
            if (colrhandlr != null)
            {
                // Iterates backward so RemoveAt does not shift entries that are still to be
                // checked.
                for (int i = colrhandlr.colors.Count - 1; i >= 0; i--)
                {
                    if (colrhandlr.colors[i].colorName == "gravgunorange")
                    {
                        colrhandlr.colors.RemoveAt(i);
                    }
                }
                colrhandlr.UpdateColors();
            }
            if (glowlight != null)
            {
                Destroy(glowlight);
            }
            Destroy(this);
        }
    }
}
