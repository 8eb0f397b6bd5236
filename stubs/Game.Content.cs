// Stand-in for the game's content database (DM): the asset loader and the Landfall database with
// their private tables, filled with the stand-in game's own weapons, shots, unit blueprints and
// English texts, built in code under an inactive prefab holder.
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace DM
{
    public class AssetLoader
    {
        internal readonly Dictionary<DatabaseID, Object> m_nonStreamableAssets = new Dictionary<DatabaseID, Object>();
    }

    public class LandfallContentDatabase
    {
        internal readonly Dictionary<DatabaseID, GameObject> m_weapons = new Dictionary<DatabaseID, GameObject>(), m_projectiles = new Dictionary<DatabaseID, GameObject>();
        internal readonly List<UnitBlueprint> blueprints = new List<UnitBlueprint>();
        public IEnumerable<GameObject> GetWeapons() => m_weapons.Values;
        public IEnumerable<GameObject> GetProjectiles() => m_projectiles.Values;
        public IEnumerable<UnitBlueprint> GetUnitBlueprints() => blueprints;
    }

    public class ContentDatabase
    {
        internal static ContentDatabase instance;
        /// <summary>Null until the game has loaded its content.</summary>
        public static ContentDatabase Instance() => instance;
        public AssetLoader AssetLoader { get; } = new AssetLoader();
        public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();

        /// <summary>
        /// Loads the game's content, leaving out the weapons and shots whose English text is in leftOut.
        /// Entities are named WEAPON_/PROJECTILE_ and their English text in capitals; prefabs are named
        /// by that text without spaces.
        /// </summary>
        public static ContentDatabase Load(ICollection<string> leftOut)
        {
            var db = new ContentDatabase();
            LandfallContentDatabase tables = db.LandfallContentDatabase;
            Localizer.english.Clear();
            var prefabs = new GameObject("GamePrefabs");
            prefabs.SetActive(false);
            int next = 0;

            GameObject Part(GameObject parent, string name, Vector3 at)
            {
                var go = new GameObject(name);
                go.transform.SetParent((parent ?? prefabs).transform, false);
                go.transform.localPosition = at;
                return go;
            }
            void Particles(GameObject go) { go.AddComponent<ParticleSystem>(); go.AddComponent<ParticleSystemRenderer>(); }
            DatabaseEntity Entry(GameObject go, string english, Dictionary<DatabaseID, GameObject> table)
            {
                string key = (table == tables.m_weapons ? "WEAPON_" : "PROJECTILE_") + english.ToUpperInvariant().Replace(' ', '_');
                Localizer.english[key] = english;
                var entity = new DatabaseEntity { Name = key, GUID = new DatabaseID(0, ++next) };
                if (!leftOut.Contains(english)) table[entity.GUID] = (GameObject)(db.AssetLoader.m_nonStreamableAssets[entity.GUID] = go);
                return entity;
            }
            GameObject blast = Part(null, "NeonBlast", Vector3.zero);
            Particles(blast);
            GameObject Shot(string english, float speed, float damage, float gravity, bool effects)
            {
                GameObject go = Part(null, english.Replace(" ", ""), Vector3.zero);
                go.AddComponent<Projectile>();
                go.AddComponent<TeamHolder>();
                go.AddComponent<ProjectileEntity>().Entity = Entry(go, english, tables.m_projectiles);
                MoveTransform move = go.AddComponent<MoveTransform>();
                move.selfImpulse = new Vector3(0f, 0f, speed);
                move.gravity = gravity;
                ProjectileHit hit = go.AddComponent<ProjectileHit>();
                hit.damage = damage;
                hit.force = 2f;
                if (!effects) return go;
                hit.ignoreTeamMates = true;
                hit.objectsToSpawn = new[] { new ObjectToSpawn { objectToSpawn = blast } };
                hit.hitEvents = new[] { new HitEvents() };
                hit.onUnitsEvent = new[] { new HitEvents() };
                go.AddComponent<ProjectileSound>();
                go.AddComponent<ProjectileHitEffect>();
                go.AddComponent<CollisionWeapon>().damage = damage;
                go.AddComponent<CollisionWeaponEffect>();
                Particles(Part(go, "Glow", Vector3.zero));
                Part(go, "Trail", Vector3.zero).AddComponent<TrailRenderer>();
                return go;
            }
            GameObject Gun(string english, GameObject shot, int shots, float cooldown, float range, string faction)
            {
                GameObject go = Part(null, english.Replace(" ", ""), Vector3.zero);
                WeaponItem item = go.AddComponent<WeaponItem>();
                item.Entity = Entry(go, english, tables.m_weapons);
                item.tags.Add(new CharacterItem.Tag { tagType = CharacterItem.TagType.Item, value = faction });
                RangeWeapon weapon = go.AddComponent<RangeWeapon>();
                weapon.ObjectToSpawn = shot;
                weapon.numberOfObjects = shots;
                weapon.internalCooldown = cooldown;
                weapon.maxRange = range;
                GameObject model = Part(go, "Model", Vector3.zero);
                model.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = english };
                model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = english, mainTexture = new Texture() };
                Part(go, "ShootPosition", new Vector3(0f, 0.1f, 0.8f)).AddComponent<ShootPosition>();
                Particles(Part(go, "MuzzleFlash", new Vector3(0f, 0.1f, 0.8f)));
                return go;
            }
            void Laydown(GameObject gun)
            {
                RangeWeapon weapon = gun.GetComponent<RangeWeapon>();
                WeaponAnimation animation = gun.AddComponent<WeaponAnimation>();
                animation.animationName = "Laydown";
                WeaponForceAnimation force = gun.AddComponent<WeaponForceAnimation>();
                force.animations = new[] { new Vector3(0f, -3f, 0f), new Vector3(0f, -1f, 0f) };
                weapon.shootEvent.AddPersistentListener(animation, "PlayAnimation");
                weapon.shootEvent.AddPersistentListener(force, "PlayForceAnimation");
            }

            Gun("Neon Tesla Torrent", Shot("Neon Tesla Bolt", 40f, 30f, 0f, false), 3, 1f, 20f, "Neon");
            GameObject plasma = Gun("Neon Plasma Pulses", Shot("Neon Plasma Pulse", 40f, 25f, 0f, false), 2, 0.8f, 20f, "Neon");
            Part(plasma, "Skin", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
            Part(plasma, "Trail", new Vector3(0f, 0.1f, 0.8f)).AddComponent<TrailRenderer>();
            Part(plasma, "HandRight", new Vector3(0f, -0.05f, -0.15f)).AddComponent<HandRight>();
            Gun("Neon Annihilation Apex 01", Shot("Neon Apex Orb", 30f, 60f, 0f, true), 1, 1f, 20f, "Neon");
            Gun("Neon Break Blaster", Shot("Neon Break Bolt", 30f, 50f, 0f, true), 1, 1f, 20f, "Neon");
            GameObject fireball = Shot("Fireball Orb", 20f, 80f, 9.81f, false);
            fireball.AddComponent<MoveTransformMissile>().upForce = 3f;
            fireball.AddComponent<Compensation>().upwardsRangeCompensation = 0.2f;
            fireball.AddComponent<Rigidbody>();
            Gun("Fireball Staff", fireball, 1, 1.5f, 30f, "Fantasy");
            Laydown(Gun("MG42", Shot("MG42 Bullet", 80f, 20f, 2f, false), 1, 0.1f, 40f, "Modern"));
            Laydown(Gun("M2", Shot("M2 Bullet", 90f, 30f, 2f, false), 1, 0.15f, 50f, "Modern"));
            foreach (string bullet in new[] { "M1911 Bullet", "PPSh Bullet", "M16 Bullet" }) Shot(bullet, 70f, 15f, 3f, false);
            tables.blueprints.Add(new UnitBlueprint { name = "Peasant", health = 100f });
            tables.blueprints.Add(new UnitBlueprint { name = "Knight", health = 300f });
            tables.blueprints.Add(new UnitBlueprint { name = "Farmer", health = 80f });
            return instance = db;
        }
    }
}
