/*
 * Grabs a physics prop with the gravity gun, floats it beside the shooter facing the nearest
 * enemy, then throws it at that enemy. Enemies overlapped by the prop's colliders take damage.
 * findaprop locates a prop through a component type and rig field reached by reflection, and
 * grabdaprop attaches this component to the prop's rig and takes a gun hold slot that OnDestroy
 * returns. The coroutine reuses gravpuntguy's hold time, sounds, enemy search and liveness check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace TraversalWeapons
{
    public class gravpuntprop : MonoBehaviour
    {
        public Landfall.TABS.Unit theshootr;
        public Rigidbody proprig;
        public GravityGun thegun;

        public static float toyboxgrabdist = 15f;

        /// <summary>
        /// Reflection handles not assigned in this class; while either is null, findaprop returns
        /// null.
        /// </summary>
        public static System.Type toybuildtyp;
        public static FieldInfo toybuildrigfeild;

        /// <summary>
        /// Gathered once when the coroutine starts and used for the overlap hit checks during
        /// flight.
        /// </summary>
        private Collider[] propcolz;
        private AudioSource theloopsrc;
        private HashSet<Landfall.TABS.Unit> unitzihit = new HashSet<Landfall.TABS.Unit>();

        public static Rigidbody findaprop(Vector3 wherepos)
        {
            if (toybuildtyp == null || toybuildrigfeild == null)
            {
                return null;
            }

            Rigidbody nearest = null;
            float howclose = float.MaxValue;

            // Searches within toyboxgrabdist units for the nearest non-kinematic rig that is not already held.
            // Several colliders of one prop resolve to the same rig.
            foreach (Collider collidre in Physics.OverlapSphere(wherepos, toyboxgrabdist))
            {
                // Walks up the hierarchy to the reflected component, then reads its rig through
                // the reflected field.
                Component toy = collidre.GetComponentInParent(toybuildtyp);
                if (toy == null)
                {
                    continue;
                }
                Rigidbody therigfeel = (Rigidbody)toybuildrigfeild.GetValue(toy);
                // Skipping rigs that already carry this component keeps a held prop from being
                // offered again.
                if (therigfeel == null || therigfeel.isKinematic || therigfeel.GetComponent<gravpuntprop>() != null)
                {
                    continue;
                }
                float dis = (therigfeel.position - wherepos).sqrMagnitude;
                if (dis < howclose)
                {
                    howclose = dis;
                    nearest = therigfeel;
                }
            }
            return nearest;
        }

        public static void grabdaprop(Landfall.TABS.Unit theshootr, Rigidbody proprig, GravityGun thegun)
        {
            // Only the shooter's liveness and the gun's hold limit are checked before attaching.
            if (gravpuntguy.guyisgone(theshootr) || thegun.howmanyheld >= GravityGun.howmanyitcanbehold)
            {
                return;
            }
            gravpuntprop p = proprig.gameObject.AddComponent<gravpuntprop>();
            p.theshootr = theshootr;
            p.proprig = proprig;
            p.thegun = thegun;
            thegun.howmanyheld++;
        }

        void OnDestroy()
        {
            if (thegun != null)
            {
                thegun.howmanyheld--;
            }
        }

        void Start()
        {
            StartCoroutine(grabholdthrow());
        }

        IEnumerator grabholdthrow()
        {
            propcolz = proprig.GetComponentsInChildren<Collider>();

            Landfall.TABS.Team shootrteam = theshootr.Team;
            // The target is picked once from the shooter's position, and the hover direction
            // tracks it while it lives.
            Landfall.TABS.Unit thetarget = gravpuntguy.findnearenemy(theshootr.data.mainRig.position, shootrteam, null);

            if (gravpuntguy.theloopsfx != null)
            {
                // The loop source sits on the prop itself, so it is destroyed on its own at the
                // end.
                theloopsrc = gravpuntguy.makeasrc(this.gameObject, gravpuntguy.theloopsfx, true);
            }
            gravpuntguy.playonce(gravpuntguy.thepickupsfx, proprig.position);

            if (thegun != null)
            {
                thegun.glowfor(gravpuntguy.howlongweholdem);
            }

            // Gravity stays off for the hold and is restored at the end if the prop still exists.
            proprig.useGravity = false;

            float howlongheld = 0f;
            Vector3 whereucamefrom = theshootr.data.mainRig.transform.forward;

            // The hold ends early if the prop is destroyed or the shooter dies, and in either case
            // no throw follows.
            while (howlongheld < gravpuntguy.howlongweholdem
                && proprig != null && !gravpuntguy.guyisgone(theshootr))
            {
                yield return new WaitForFixedUpdate();
                howlongheld += Time.fixedDeltaTime;

                if (proprig == null || gravpuntguy.guyisgone(theshootr))
                {
                    break;
                }

                // Points the hover spot flat toward a live target; once that target is gone, the
                // last direction is kept. The spot is 3 units out and 1.2 up, higher than the 0.5
                // used for units.
                if (!gravpuntguy.guyisgone(thetarget))
                {
                    whereucamefrom = thetarget.data.mainRig.position - theshootr.data.mainRig.position;
                    whereucamefrom.y = 0f;
                    whereucamefrom.Normalize();
                }
                Vector3 targetpos = theshootr.data.mainRig.position
                    + whereucamefrom * 3f + Vector3.up
                      * (1.2f + Mathf.Sin(howlongheld * 5f) * 0.15f);

                // Uses the same steering as for units: gain 6, capped at 45, blended 40% per step,
                // with 10% spin decay.
                proprig.velocity = Vector3.Lerp(proprig.velocity,
                  Vector3.ClampMagnitude((targetpos - proprig.position) * 6f, 45f), 0.4f);
                proprig.angularVelocity *= 0.9f;
            }

            if (proprig != null && !gravpuntguy.guyisgone(theshootr))
            {
                if (theloopsrc != null)
                {
                    theloopsrc.Stop();
                }
                gravpuntguy.playonce(gravpuntguy.thethrowsfx, proprig.position);

                // Retargets from the prop's own position if the first target died during the hold.
                if (gravpuntguy.guyisgone(thetarget))
                {
                    thetarget = gravpuntguy.findnearenemy(proprig.position, shootrteam, null);
                }
                // With no enemy left, the throw follows the last hover direction.
                Vector3 throwdirr = thetarget != null
                ? (thetarget.data.mainRig.position - proprig.position).normalized : whereucamefrom;

                // Continuous detection helps the fast prop avoid tunnelling through colliders, and
                // is reset to Discrete afterwards. The added random spin is at most 10 rad/s,
                // since insideUnitSphere has length up to 1.
                proprig.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                proprig.angularVelocity = Random.insideUnitSphere * 10f;

                float howlongflown = 0f;
                // The flight lasts 1.2 s. Velocity is forced to toyboxlaunch for the first 0.6 s
                // with gravity off, then the prop falls freely.
                while (howlongflown < 1.2f && proprig != null)
                {
                    proprig.useGravity = howlongflown > 0.6f;

                    if (howlongflown < 0.6f)
                    {
                        proprig.velocity = throwdirr * gravpuntguy.toyboxlaunch;
                    }

                    foreach (Collider collidr in propcolz)
                    {
                        if (collidr == null)
                        {
                            continue;
                        }

                        // Tests each collider's world bounds box for units. An enemy is hit once
                        // per throw for 400 damage and a 40 shove, and each hit cuts the prop's
                        // speed by 20% (70 becomes 56), though the forced speed returns while
                        // under 0.6 s.
                        foreach (Collider overlapped in Physics.OverlapBox(collidr.bounds.center, collidr.bounds.extents))
                        {
                            Landfall.TABS.Unit hitguy = overlapped.transform.root.GetComponent<Landfall.TABS.Unit>();
                            if (hitguy == null || gravpuntguy.guyisgone(hitguy) || hitguy.Team == shootrteam
                            || !unitzihit.Add(hitguy))
                            {
                                continue;
                            }
                            hitguy.data.healthHandler.TakeDamage(400f, throwdirr, theshootr);
                            hitguy.data.mainRig.AddForce(throwdirr * 40f, ForceMode.VelocityChange);
                            proprig.velocity *= 0.8f;
                        }
                    }

                    yield return new WaitForFixedUpdate();
                    howlongflown += Time.fixedDeltaTime;
                }
            }

            // Runs whether the throw finished or was cut short, so the prop never stays
            // weightless.
            if (proprig != null)
            {
                proprig.useGravity = true;
                proprig.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }

            if (theloopsrc != null)
            {
                // Only the added AudioSource is destroyed; the prop itself remains.
                Destroy(theloopsrc);
            }

            // Removing the component fires OnDestroy, which returns the gun slot.
            Destroy(this);
        }
    }
}
