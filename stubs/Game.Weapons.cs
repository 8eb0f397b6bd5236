// Stand-in for the game's weapons and shots: range weapons that attack their unit's target, shots
// that fly (speed, gravity, a missile's up-force, range compensation) and hit (damage, force, objects
// to spawn, hit events, hit effects), database entities and the weapon parts the plug-in edits.
using System;
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.Events;

public class Weapon : MonoBehaviour
{
    public float internalCooldown = 1f, maxRange = 10f;
}

public class RangeWeapon : Weapon
{
    public DataHandler connectedData;
    public UnityEvent getAttackCallEvent = new UnityEvent(), shootEvent = new UnityEvent(), shootEndEvent = new UnityEvent(), lastShotEvent = new UnityEvent();
    public int numberOfObjects = 1;
    public GameObject ObjectToSpawn;
    float nextAttack;

    /// <summary>
    /// Attacks when the target is within maxRange, the cooldown has passed and the unit's attacks are
    /// not stopped: getAttackCallEvent, numberOfObjects shots from the ShootPosition, then shootEvent.
    /// </summary>
    void Update()
    {
        DataHandler data = connectedData;
        if (data == null || data.Dead || data.targetMainRig == null || data.weaponHandler.Stopped || Time.time < nextAttack) return;
        if ((data.targetMainRig.position - data.mainRig.position).magnitude > maxRange) return;
        nextAttack = Time.time + internalCooldown;
        getAttackCallEvent.Invoke();
        ShootPosition muzzle = GetComponentInChildren<ShootPosition>();
        Vector3 from = muzzle != null ? muzzle.transform.position : transform.position;
        for (int i = 0; i < numberOfObjects && ObjectToSpawn != null; i++)
        {
            Vector3 aim = data.targetMainRig.position - from;
            GameObject shot = Instantiate(ObjectToSpawn, null);
            shot.transform.position = from;
            shot.transform.rotation = Quaternion.LookRotation(aim);
            TeamHolder holder = shot.GetComponent<TeamHolder>();
            holder.team = data.team;
            holder.spawner = data.unit.gameObject;
            float lift = 0f;
            foreach (Compensation c in shot.GetComponentsInChildren<Compensation>(false)) lift += c.upwardsRangeCompensation * aim.magnitude;
            foreach (MoveTransform move in shot.GetComponentsInChildren<MoveTransform>(false)) move.velocity = shot.transform.rotation * move.selfImpulse + Vector3.up * lift;
        }
        shootEvent.Invoke();
    }
}

namespace Landfall.TABS
{
    public readonly record struct DatabaseID(int modID, int id)
    {
        public override string ToString() => "(" + modID + ", " + id + ")";
    }

    [Serializable]
    public class DatabaseEntity
    {
        public string Name;
        public DatabaseID GUID;
        public void GenerateNewID() => GUID = new DatabaseID(UnityEngine.Random.Range(1, int.MaxValue), UnityEngine.Random.Range(1, int.MaxValue));
    }

    public class CharacterItem : MonoBehaviour
    {
        public enum TagType { Item }
        [Serializable]
        public class Tag { public TagType tagType; public string value; }
        public List<Tag> tags = new List<Tag>();
        public DatabaseEntity Entity = new DatabaseEntity();
    }

    public class WeaponItem : CharacterItem { }

    public class ProjectileEntity : MonoBehaviour
    {
        public DatabaseEntity Entity = new DatabaseEntity();
        public string DisplayName => Entity.Name != null && Localizer.english.TryGetValue(Entity.Name, out string text) ? text : Entity.Name;
    }

    public static class Localizer
    {
        public enum Language { EN }
        internal static readonly Dictionary<string, string> english = new Dictionary<string, string>();
        /// <summary>Texts keyed by entity name.</summary>
        public static Dictionary<string, string> GetLanguage(Language language) => english;
    }

    public class Projectile : MonoBehaviour { }

    public class MoveTransform : MonoBehaviour
    {
        public Vector3 selfImpulse = new Vector3(0f, 0f, 40f), velocity;
        public float gravity;
        float born;

        void Start() => born = Time.time;

        /// <summary>Falls by gravity, rises by a missile's upForce; gone below the ground or after 10 s.</summary>
        void Update()
        {
            MoveTransformMissile missile = GetComponent<MoveTransformMissile>();
            velocity += Vector3.up * ((missile != null ? missile.upForce : 0f) - gravity) * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
            if (transform.position.y < 0f || Time.time > born + 10f) Destroy(gameObject);
        }
    }

    public class MoveTransformMissile : MonoBehaviour { public float upForce; }
    public class Compensation : MonoBehaviour { public float upwardsRangeCompensation; }
    public class RaycastTrail : MonoBehaviour { public int ignoredFrames; }

    [Serializable]
    public class ObjectToSpawn { public GameObject objectToSpawn; }

    [Serializable]
    public class HitEvents { public UnityEvent hitEvent = new UnityEvent(); }

    public class HitData { public Transform transform; }

    public class ProjectileHitEffect : MonoBehaviour
    {
        public virtual bool DoEffect(HitData hit) => false;
    }

    public class ProjectileSound : ProjectileHitEffect { }
    public class ProjectileBounce : ProjectileHitEffect { }
    public class CollisionWeapon : MonoBehaviour { public float damage, onImpactForce; }
    public class CollisionWeaponEffect : MonoBehaviour { }

    public class ProjectileHit : MonoBehaviour
    {
        public float damage = 10f, force = 1f, radius = 0.3f;
        public bool alwaysHitTeamMates, ignoreTeamMates;
        public ObjectToSpawn[] objectsToSpawn = new ObjectToSpawn[0];
        public HitEvents[] hitEvents = new HitEvents[0], onUnitsEvent = new HitEvents[0];
        bool done;
        Vector3 last;

        /// <summary>Lets the shot hit again.</summary>
        public void Reset() => done = false;

        void Start() => last = transform.position;

        /// <summary>Checks the path flown since the last frame for a unit it may hit.</summary>
        void Update()
        {
            Vector3 now = transform.position, path = now - last;
            int steps = 1 + (int)(path.magnitude / radius);
            for (int i = 1; i <= steps && !done; i++)
                foreach (Collider c in Physics.OverlapSphere(last + path * ((float)i / steps), radius)) if (TryHit(c, path)) break;
            last = now;
        }

        /// <summary>
        /// A live unit that is not the shooter's, and a team-mate only with alwaysHitTeamMates and
        /// without ignoreTeamMates, takes the damage and force; then the objects to spawn, hit events
        /// and every hit effect run, and the used shot goes.
        /// </summary>
        bool TryHit(Collider c, Vector3 path)
        {
            TeamHolder holder = GetComponentInParent<TeamHolder>();
            Unit unit = c.transform.root.GetComponent<Unit>();
            if (unit == null || unit.data.Dead || (holder.spawner != null && holder.spawner.transform.root == unit.transform)) return false;
            if (unit.Team == holder.team && (!alwaysHitTeamMates || ignoreTeamMates)) return false;
            done = true;
            Vector3 direction = path.normalized;
            unit.data.healthHandler.TakeDamage(damage, direction, holder.spawner != null ? holder.spawner.transform.root.GetComponent<Unit>() : null);
            unit.data.mainRig.AddForce(direction * force, ForceMode.VelocityChange);
            foreach (ObjectToSpawn spawn in objectsToSpawn)
            {
                GameObject spawned = Instantiate(spawn.objectToSpawn, null);
                spawned.transform.position = c.transform.position;
                Debug.Log("spawned: " + spawned.name + " at " + spawned.transform.position);
                Destroy(spawned, 1f);
            }
            foreach (HitEvents e in hitEvents) e.hitEvent.Invoke();
            foreach (HitEvents e in onUnitsEvent) e.hitEvent.Invoke();
            var hit = new HitData { transform = c.transform };
            foreach (ProjectileHitEffect effect in GetComponentsInChildren<ProjectileHitEffect>()) effect.DoEffect(hit);
            Destroy(gameObject);
            return true;
        }
    }

    public class ShootPosition : MonoBehaviour { }
    public class HandRight : MonoBehaviour { }
    public class HandLeft : MonoBehaviour { }

    /// <summary>Called by its weapon's shootEvent: the wielder plays the animation.</summary>
    public class WeaponAnimation : MonoBehaviour
    {
        public string animationName;
        public void PlayAnimation() => Debug.Log("animation: " + GetComponentInParent<RangeWeapon>().connectedData.unit.name + " plays " + animationName);
    }

    /// <summary>Called by its weapon's shootEvent: pushes the wielder's main rig by each force.</summary>
    public class WeaponForceAnimation : MonoBehaviour
    {
        public Vector3[] animations = new Vector3[0];
        public void PlayForceAnimation()
        {
            foreach (Vector3 force in animations) GetComponentInParent<RangeWeapon>().connectedData.mainRig.AddForce(force, ForceMode.VelocityChange);
        }
    }
}
