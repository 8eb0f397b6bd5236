using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Tags;
using Landfall.TABS.AI.Systems;
using Landfall.TABS.GameMode;
using Unity.Entities;

namespace TraversalWeapons
{
    // cannon that spawns a random unit at the muzzle, kills it and flings the body
    public class deddudecannon : MonoBehaviour
    {
        // range weapon doing the firing
        private RangeWeapon myrngwepon;

        // muzzle spot the body gets launched from
        private Transform daspotshot;

        private void Start()
        {
            // cached from the spawned weapon instance
            myrngwepon = GetComponentInChildren<RangeWeapon>(true);

            // shoot position for launch, if missing use here
            ShootPosition shootspot = GetComponentInChildren<ShootPosition>(true);
            daspotshot = shootspot != null ? shootspot.transform : transform;

            if (myrngwepon != null)
            {
                myrngwepon.getAttackCallEvent.AddListener(launchthisguyandpunthim);
            }
        }

        private void launchthisguyandpunthim()
        {
            // who is firing, needed for team, place, and target aim
            DataHandler shootdata = myrngwepon.connectedData;
            if (shootdata == null || shootdata.mainRig == null)
            {
                return;
            }

            // every non-null unit blueprint
            List<UnitBlueprint> randguylist = new List<UnitBlueprint>();
            foreach (UnitBlueprint guyz in DM.ContentDatabase.Instance().LandfallContentDatabase.GetUnitBlueprints())
            {
                if (guyz != null)
                {
                    randguylist.Add(guyz);
                }
            }
            if (randguylist.Count == 0)
            {
                return;
            }

            // launch direction toward target, else shooter forward
            Vector3 whertothrow = shootdata.mainRig.transform.forward;
            if (shootdata.targetMainRig != null)
            {
                whertothrow = shootdata.targetMainRig.position - shootdata.mainRig.position;
            }
            // Flattened so the body is thrown level. A target straight above or below leaves
            // almost no length, which falls back to the shooter's forward below.
            whertothrow.y = 0f;
            // A squared length under 0.0001 is a length under 0.01.
            if (whertothrow.sqrMagnitude < 0.0001f)
            {
                whertothrow = shootdata.mainRig.transform.forward;
            }
            whertothrow.Normalize();

            // spawned ahead of the muzzle, away from shooter
            Unit deddude;
            // Spawns 2.5 units ahead of the muzzle along the throw direction, on the shooter's
            // team. Random.Range with ints excludes the upper bound, so the index stays inside the
            // list.
            randguylist[UnityEngine.Random.Range(0, randguylist.Count)].Spawn(daspotshot.position + whertothrow * 2.5f, Quaternion.LookRotation(whertothrow), shootdata.team, out deddude);
            if (deddude != null)
            {
                // one frame to initialize, then kill and fling
                StartCoroutine(killnyeetit(deddude, whertothrow));
            }
        }

        private IEnumerator killnyeetit(Unit deddude, Vector3 whertothrow)
        {
            // Waits one frame so the spawned unit finishes setting up before Die is called.
            yield return null;
            if (deddude == null || deddude.data == null || deddude.data.healthHandler == null)
            {
                yield break;
            }

            // no killer unit
            deddude.data.healthHandler.Die(null);
            // Waits for a physics step after the death before setting velocities on the body
            // parts.
            yield return new WaitForFixedUpdate();
            if (deddude == null)
            {
                yield break;
            }

            // fling every body part along the throw direction
            RigidbodyHolder righolder = deddude.GetComponentInChildren<RigidbodyHolder>();
            if (righolder != null && righolder.AllRigs != null)
            {
                foreach (Rigidbody rig in righolder.AllRigs)
                {
                    // Kinematic rigidbodies are skipped, since setting velocity does not move
                    // them.
                    if (rig != null && !rig.isKinematic)
                    {
                        // Each part leaves at about 60.5 units per second: 60 along the flat throw
                        // direction plus 8 upward.
                        rig.velocity = whertothrow * 60f + Vector3.up * 8f;
                        rig.angularVelocity = UnityEngine.Random.insideUnitSphere * 5f;
                    }
                }
            }
        }
    }

    // bullet hit effect, moves the hit unit to the other team
    public class TeamFlipHitEffect : ProjectileHitEffect
    {
        public override bool DoEffect(HitData hit)
        {
            if (hit == null || hit.transform == null)
            {
                return false;
            }

            // unit at the root of what was hit, ignore non-units
            Unit hitguy = hit.transform.root.GetComponentInChildren<Unit>();
            if (hitguy == null || hitguy.data == null || hitguy.data.Dead)
            {
                return false;
            }

            // only the two normal teams
            Team oldid = hitguy.Team;
            // Any other team is left as it is, since the swap below only maps Red and Blue onto
            // each other.
            if (oldid != Team.Red && oldid != Team.Blue)
            {
                return false;
            }

            // swap to the other team
            Team newid = oldid == Team.Red ? Team.Blue : Team.Red;

            // remember whether the unit counted toward its old team's win condition
            TeamSystem teamsystem = World.Active.GetOrCreateManager<TeamSystem>();
            List<Unit> oldwinners = teamsystem.GetWinConditionTeamUnits(oldid);
            bool countit = oldwinners != null && oldwinners.Contains(hitguy);

            // team membership methods are private, so call them through reflection
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            Type teamsystype = typeof(TeamSystem);
            // Removal runs before adding, and countit was read before both, so the old team's
            // win-condition membership decides the last argument passed to AddUnitToTeam.
            teamsystype.GetMethod("RemoveUnitFromTeam", flags).Invoke(teamsystem, new object[]{ hitguy, oldid });
            teamsystype.GetMethod("AddUnitToTeam", flags).Invoke(teamsystem, new object[]{ hitguy, newid, !countit });

            // unit and its data carry the team too
            hitguy.Team = newid;
            hitguy.data.team = newid;

            // the ecs entity stores the team and current target as well
            GameObjectEntity goentity = hitguy.GetComponent<GameObjectEntity>();
            if (goentity != null && goentity.EntityManager != null)
            {
                EntityManager entitymanager = goentity.EntityManager;
                entitymanager.SetSharedComponentData(goentity.Entity, new Landfall.TABS.AI.Components.Team {Value = (int)newid});
                if (entitymanager.HasComponent<HasTargetTag>(goentity.Entity))
                {
                    // Clearing the target stops the flipped unit from going on after a unit that
                    // is now on its own side.
                    entitymanager.SetComponentData(goentity.Entity, new HasTargetTag {Target = Entity.Null});
                }

                // clear other units' targets that point at the flipped unit
                foreach (Unit otherguy in new List<Unit>(teamsystem.GetAllUnits()))
                {
                    if (otherguy == null || otherguy == hitguy)
                    {
                        continue;
                    }

                    GameObjectEntity otherentity = otherguy.GetComponent<GameObjectEntity>();
                    if (otherentity != null && entitymanager.HasComponent<HasTargetTag>(otherentity.Entity) && entitymanager.GetComponentData<HasTargetTag>(otherentity.Entity).Target == goentity.Entity)
                    {
                        entitymanager.SetComponentData(otherentity.Entity, new HasTargetTag {Target = Entity.Null});
                    }
                }
            }

            // repaint team holders and colors across the whole unit
            Transform unitroot = hitguy.transform.root;
            foreach (TeamHolder teamholder in unitroot.GetComponentsInChildren<TeamHolder>(true))
            {
                teamholder.team = newid;
            }
            foreach (TeamColor coloro in unitroot.GetComponentsInChildren<TeamColor>())
            {
                coloro.SetTeamColor(newid);
            }
            // oldwinners was fetched before the removal and is read again here. Only a unit that
            // counted toward the old team's win condition can reach the game mode check.
            if (countit && oldwinners.Count == 0)
            {
                // old team has no units left, let the game mode check for a win
                BaseGameMode gamemode = ServiceLocator.GetService<GameModeService>().CurrentGameMode;
                if (gamemode != null && gamemode.WinConditionPropagator != null)
                {
                    gamemode.WinConditionPropagator.OnUnitDied(hitguy);
                }
            }

            return false;
        }
    }

    // bullet hit effect, swaps the positions of the shooter and the hit unit
    public class swaplocshitfx : ProjectileHitEffect
    {
        public override bool DoEffect(HitData hit)
        {
            if (hit == null || hit.transform == null)
            {
                return false;
            }

            // shooter comes from the projectile's spawner
            TeamHolder projteam = GetComponentInParent<TeamHolder>();
            // This effect sits on the projectile, so its TeamHolder spawner is the shooter.
            // Without one there is nobody to swap with.
            if (projteam == null || projteam.spawner == null)
            {
                return false;
            }
            Unit meguy = projteam.spawner.transform.root.GetComponentInChildren<Unit>();
            Unit uguy = hit.transform.root.GetComponentInChildren<Unit>();
            // A self-hit, or a dead unit on either side, ends the effect with no movement.
            if (meguy == null || uguy == null || meguy == uguy || meguy.data == null || uguy.data == null || meguy.data.Dead || uguy.data.Dead || meguy.data.mainRig == null || uguy.data.mainRig == null)
            {
                return false;
            }

            // offset between main rigs, moved both ways
            Vector3 swapdelt = uguy.data.mainRig.position - meguy.data.mainRig.position;
            // Same offset, opposite directions. A shooter at (0,0,0) and a target at (10,0,2) move
            // by (10,0,2) and (-10,0,-2), so they trade places.
            pushthisman(meguy, swapdelt);
            pushthisman(uguy, -swapdelt);
            return false;
        }

        private static void pushthisman(Unit guytoshove, Vector3 swapdelt)
        {
            RigidbodyHolder myrigs = guytoshove.GetComponentInChildren<RigidbodyHolder>();
            if (myrigs == null || myrigs.AllRigs == null)
            {
                return;
            }
            foreach (Rigidbody rigzz in myrigs.AllRigs)
            {
                if (rigzz != null)
                {
                    // Every rigidbody gets the same offset, so the body keeps its pose instead of
                    // only the main rig moving.
                    rigzz.position += swapdelt;
                }
            }
        }
    }
}
