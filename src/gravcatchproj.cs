/*
 * Lets a gravity gun's wielder catch enemy projectiles and send them back. GravityGun.Update calls
 * LookForProjectiles, which filters a cached scene-wide projectile list, attaches this component
 * to each projectile that qualifies, fills its fields and raises the gun's held count. Unity runs
 * Start later, after those fields are set, and Start begins the coroutine that freezes the
 * projectile, gives it to the catcher's team, holds it, then throws it and removes the component.
 * OnDestroy lowers the held count again. The refresh and sound timers are static, so every gun
 * shares them.
 */
using System.Collections;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using TFBGames;
using UnityEngine;
using Unity.Entities;

namespace TraversalWeapons
{
    // on a caught projectile: held in front of the catcher for catchholdtim seconds, then thrown back
    public class gravcatchproj : MonoBehaviour
    {
        // how long a caught projectile is held
        public const float catchholdtim = 0.4f;

        // next projectile list refresh
        private static float nextrefrshtimm;

        // next catch or throw sound
        private static float nextsfxtimm;

        // who caught the projectile and with which gun
        public Unit theshootr;
        /// <summary>
        /// Its howmanyheld is raised when the catch is made and lowered in OnDestroy.
        /// </summary>
        public GravityGun thegun;

        // the projectile moves by either a MoveTransform or a Rigidbody
        public MoveTransform themove;
        /// <summary>
        /// Stays null when themove is set, so setvelo and OnDisable act on only one mover.
        /// </summary>
        public Rigidbody therig;

        // velocity and shooter from before the catch
        public Vector3 origvelo;
        public GameObject origshootrgo;

        /// <summary>
        /// Gravity setting from before the freeze, put back in OnDisable; it stays false on the
        /// MoveTransform path.
        /// </summary>
        private bool hadgravv;

        /// <summary>
        /// Static switch read by GravityGun.Update; when false, no gun scans.
        /// </summary>
        public static bool catchon = true;

        /// <summary>
        /// Greatest distance from the catcher's main rig to the projectile.
        /// </summary>
        public static float catchrang = 30f;

        /// <summary>
        /// Cache shared by all guns; entries can be destroyed between refreshes, so each one is
        /// null-checked.
        /// </summary>
        private static Projectile[] allprojs = new Projectile[0];

        public static void LookForProjectiles(Unit theshootr, GravityGun thegun)
        {
            // refresh the projectile list at most every 0.1 seconds
            if (Time.time >= nextrefrshtimm)
            {
                // With several guns scanning, the scene search still runs at most ten times a
                // second in total.
                nextrefrshtimm = Time.time + 0.1f;
                allprojs = FindObjectsOfType<Projectile>();
            }

            foreach (Projectile bullz in allprojs)
            {
                // stop once the gun holds its maximum
                if (thegun.howmanyheld >= GravityGun.howmanyitcanbehold)
                {
                    break;
                }
                // A projectile that already carries this component is skipped, so it can't be
                // caught twice.
                if (bullz == null || bullz.GetComponent<gravcatchproj>() != null)
                {
                    continue;
                }

                // only projectiles of another team
                TeamHolder projteam = bullz.GetComponent<TeamHolder>();
                if (projteam == null || projteam.team == theshootr.Team)
                {
                    continue;
                }

                MoveTransform themove = bullz.GetComponentInChildren<MoveTransform>();
                Rigidbody therig = bullz.GetComponentInChildren<Rigidbody>();
                // Skips a projectile whose MoveTransform is turned off, or one with no
                // MoveTransform and no moving Rigidbody.
                if ((themove != null && !themove.enabled) || (themove == null && (therig == null || therig.isKinematic)))
                {
                    continue;
                }

                // in range, fast enough and heading toward the catcher
                Vector3 origvelo = themove != null ? themove.velocity : therig.velocity;
                Vector3 tocatcher = theshootr.data.mainRig.position - bullz.transform.position;
                // Dot 0.3 allows about 72 degrees off the line to the catcher; for example a
                // projectile 20 away flying at 10 straight at the catcher passes, while one at 2
                // speed is dropped.
                if (tocatcher.magnitude > catchrang || origvelo.magnitude < 3f || Vector3.Dot(origvelo.normalized, tocatcher.normalized) < 0.3f)
                {
                    continue;
                }

                gravcatchproj caughtone = bullz.gameObject.AddComponent<gravcatchproj>();
                caughtone.theshootr = theshootr;
                caughtone.thegun = thegun;
                caughtone.themove = themove;
                caughtone.therig = themove != null ? null : therig;
                caughtone.origvelo = origvelo;
                // Saved before returntosender rewrites the spawner, so the throw can aim at the
                // first shooter.
                caughtone.origshootrgo = projteam.spawner;
                // Raised per catch, which is what the cap check at the top of the loop counts
                // against.
                thegun.howmanyheld++;
            }
        }

        private static void playcatchsound(AudioClip theclip, Vector3 wherepos)
        {
            if (Time.time < nextsfxtimm)
            {
                return;
            }
            // One shared quarter-second gap keeps many catches in a row from stacking sounds.
            nextsfxtimm = Time.time + 0.25f;

            gravpuntguy.playonce(theclip, wherepos);
        }

        private void Start()
        {
            StartCoroutine(returntosender());
        }

        private void setvelo(Vector3 newvelo)
        {
            if (themove != null)
            {
                themove.velocity = newvelo;
                return;
            }
            therig.velocity = newvelo;
        }

        private IEnumerator returntosender()
        {
            playcatchsound(gravpuntguy.thepickupsfx, transform.position);
            if (thegun != null)
            {
                thegun.glowfor(catchholdtim);
            }

            // freeze the projectile
            if (themove != null)
            {
                themove.enabled = false;
            }
            else
            {
                hadgravv = therig.useGravity;
                therig.useGravity = false;
            }
            setvelo(Vector3.zero);

            // the projectile now belongs to the catcher's team
            TeamHolder teamholder = GetComponent<TeamHolder>();
            // After this the projectile counts as the catcher's, so it can hit the catcher's
            // enemies and is ignored by guns on that team.
            teamholder.team = theshootr.Team;
            teamholder.spawner = theshootr.transform.root.gameObject;

            // hold it in front of the catcher
            RaycastTrail thetrail = GetComponentInChildren<RaycastTrail>();
            float howlongheld = 0f;
            while (howlongheld < catchholdtim && !gravpuntguy.guyisgone(theshootr))
            {
                if (thetrail != null)
                {
                    thetrail.ignoredFrames = 3;
                }
                setvelo(Vector3.zero);

                // Eases 30 percent of the way each frame toward a point 2.5 ahead of and 1.2 above
                // the catcher, so the pull speed depends on frame rate.
                transform.position = Vector3.Lerp(transform.position,
                    theshootr.data.mainRig.position + theshootr.data.mainRig.transform.forward * 2.5f + Vector3.up * 1.2f,
                    0.3f);
                howlongheld += Time.deltaTime;
                yield return null;
            }

            // When the catcher is gone, the projectile keeps its saved velocity but stays on the
            // catcher's team.
            if (gravpuntguy.guyisgone(theshootr))
            {
                // catcher gone, let it go on as before
                setvelo(origvelo);
            }
            else
            {
                // aim back at the original shooter, else reverse the original direction
                Vector3 throwdir = -origvelo.normalized;
                if (origshootrgo != null)
                {
                    Unit sendr = origshootrgo.GetComponentInChildren<Unit>();
                    if (!gravpuntguy.guyisgone(sendr))
                    {
                        // Aims straight at the original shooter's main rig, where that unit is
                        // still around.
                        throwdir = (sendr.data.mainRig.position - transform.position).normalized;
                    }
                }

                // let the projectile hit again
                ProjectileHit projhit = GetComponentInChildren<ProjectileHit>();
                if (projhit != null)
                {
                    projhit.Reset();
                }
                if (thetrail != null)
                {
                    thetrail.ignoredFrames = 3;
                }

                playcatchsound(gravpuntguy.thethrowsfx, transform.position);
                transform.rotation = Quaternion.LookRotation(throwdir);
                // For example, a projectile caught at speed 20 goes back at 30.
                setvelo(throwdir * origvelo.magnitude * 1.5f);
            }

            // Removing the component runs OnDisable and then OnDestroy, which give back movement
            // and lower the held count.
            Destroy(this);
        }

        private void OnDestroy()
        {
            if (thegun != null)
            {
                // Runs too when the projectile is destroyed while held, so the gun's count drops
                // in that case as well.
                thegun.howmanyheld--;
            }
        }

        private void OnDisable()
        {
            // restore the projectile's own movement
            if (themove != null)
            {
                themove.enabled = true;
            }
            if (therig != null)
            {
                therig.useGravity = hadgravv;
            }
            // Disabling the component or its object ends the catch for good.
            Destroy(this);
        }
    }
}
