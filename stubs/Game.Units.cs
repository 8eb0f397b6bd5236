// Stand-in for the game's units and battle rules: units that target the nearest live enemy, their
// data, health and death, weapon handlers, colours, the team system with its win-condition lists,
// the game mode that names a winner, and unit blueprints that build and arm units.
using System;
using System.Collections.Generic;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Tags;
using Landfall.TABS.AI.Systems;
using Landfall.TABS.GameMode;
using Unity.Entities;
using UnityEngine;

namespace Landfall.TABS
{
    public enum Team { Red, Blue, Neutral }

    public class Unit : MonoBehaviour
    {
        public DataHandler data;
        public Team Team;

        /// <summary>Keeps its entity's target while that is a live enemy (by entity team), else takes the nearest one.</summary>
        void Update()
        {
            if (data.Dead) return;
            GameObjectEntity me = GetComponent<GameObjectEntity>();
            EntityManager entities = me.EntityManager;
            List<Unit> all = World.Active.GetOrCreateManager<TeamSystem>().GetAllUnits();
            int myTeam = entities.GetSharedComponentData<AI.Components.Team>(me.Entity).Value;
            bool IsEnemy(Unit u) => u != null && u != this && !u.data.Dead && entities.GetSharedComponentData<AI.Components.Team>(u.GetComponent<GameObjectEntity>().Entity).Value != myTeam;
            Entity current = entities.GetComponentData<HasTargetTag>(me.Entity).Target;
            Unit target = all.Find(u => u != null && current != Entity.Null && u.GetComponent<GameObjectEntity>().Entity == current);
            if (!IsEnemy(target))
            {
                target = null;
                foreach (Unit u in all)
                    if (IsEnemy(u) && (target == null || (u.data.mainRig.position - data.mainRig.position).sqrMagnitude < (target.data.mainRig.position - data.mainRig.position).sqrMagnitude)) target = u;
                entities.SetComponentData(me.Entity, new HasTargetTag { Target = target == null ? Entity.Null : target.GetComponent<GameObjectEntity>().Entity });
            }
            data.targetMainRig = target == null ? null : target.data.mainRig;
        }
    }

    public class DataHandler : MonoBehaviour
    {
        public Unit unit;
        public Team team;
        public Rigidbody mainRig, targetMainRig;
        public bool Dead;
        public float fallTime;
        public HealthHandler healthHandler;
        public WeaponHandler weaponHandler;
    }

    public class HealthHandler : MonoBehaviour
    {
        public float health = 100f;

        public void TakeDamage(float damage, Vector3 direction, Unit damager)
        {
            DataHandler data = GetComponent<DataHandler>();
            if (data.Dead) return;
            health -= damage;
            Debug.Log("hit: " + data.unit.name + " takes " + damage + " from " + (damager != null ? damager.name : "nobody") + ", health " + health);
            if (health <= 0f) Die(damager);
        }

        /// <summary>Marks the unit dead, takes it out of its team's win-condition list and tells the game mode.</summary>
        public void Die(Unit damager)
        {
            DataHandler data = GetComponent<DataHandler>();
            if (data.Dead) return;
            data.Dead = true;
            Debug.Log("death: " + data.unit.name);
            World.Active.GetOrCreateManager<TeamSystem>().GetWinConditionTeamUnits(data.unit.Team).Remove(data.unit);
            BaseGameMode mode = ServiceLocator.GetService<GameModeService>().CurrentGameMode;
            if (mode != null) mode.WinConditionPropagator.OnUnitDied(data.unit);
        }
    }

    public class WeaponHandler : MonoBehaviour
    {
        internal float stoppedUntil;
        internal bool Stopped => Time.time < stoppedUntil;
        public void StopAttacksFor(float seconds) => stoppedUntil = Math.Max(stoppedUntil, Time.time + seconds);
    }

    public class TeamHolder : MonoBehaviour
    {
        public Team team;
        public GameObject spawner;
    }

    public class TeamColor : MonoBehaviour
    {
        public Team team;
        public void SetTeamColor(Team newTeam) { team = newTeam; Paint(new List<UnitColorInstance>()); }

        /// <summary>The team's colour, tinted by each colour instance in turn.</summary>
        internal void Paint(List<UnitColorInstance> tints)
        {
            Color c = team == Team.Red ? new Color(0.8f, 0.1f, 0.1f) : team == Team.Blue ? new Color(0.1f, 0.2f, 0.8f) : new Color(0.5f, 0.5f, 0.5f);
            foreach (UnitColorInstance tint in tints) c = Color.Lerp(c, tint.color, tint.currentValue);
            GetComponent<Renderer>().sharedMaterial.color = c;
        }
    }

    public static class ServiceLocator
    {
        internal static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        public static T GetService<T>() where T : class, new()
        {
            if (!services.TryGetValue(typeof(T), out object service)) services[typeof(T)] = service = new T();
            return (T)service;
        }
    }

    public class UnitBlueprint : UnityEngine.Object
    {
        public float health = 100f;
        public GameObject RightWeapon;

        /// <summary>
        /// Builds the unit (rigs with colliders under a RigidbodyHolder, health, weapon handler, colours,
        /// team holder and colour, an entity with its team), arms it with RightWeapon and registers it.
        /// </summary>
        public void Spawn(Vector3 position, Quaternion rotation, Team team, out Unit unit)
        {
            var root = new GameObject(name);
            root.transform.position = position;
            root.transform.rotation = rotation;
            unit = root.AddComponent<Unit>();
            DataHandler data = root.AddComponent<DataHandler>();
            data.healthHandler = root.AddComponent<HealthHandler>();
            data.healthHandler.health = health;
            root.AddComponent<GravityHandler>();
            data.weaponHandler = root.AddComponent<WeaponHandler>();
            root.AddComponent<UnitColorHandler>();
            TeamHolder holder = root.AddComponent<TeamHolder>();
            holder.team = team;
            holder.spawner = root;
            var rigs = new GameObject("Rigs");
            rigs.transform.SetParent(root.transform, false);
            data.mainRig = Rig(rigs, "Hip", Vector3.zero, 1f);
            rigs.AddComponent<RigidbodyHolder>().AllRigs = new[] { data.mainRig, Rig(rigs, "Head", new Vector3(0f, 0.75f, 0f), 0.5f) };
            data.unit = unit;
            data.team = unit.Team = team;
            unit.data = data;
            foreach (TeamColor color in root.GetComponentsInChildren<TeamColor>(true)) color.SetTeamColor(team);
            GameObjectEntity link = root.AddComponent<GameObjectEntity>();
            link.EntityManager = World.Active.GetOrCreateManager<EntityManager>();
            link.Entity = link.EntityManager.CreateEntity();
            link.EntityManager.SetSharedComponentData(link.Entity, new AI.Components.Team { Value = (int)team });
            link.EntityManager.SetComponentData(link.Entity, new HasTargetTag { Target = Entity.Null });
            if (RightWeapon != null)
                foreach (RangeWeapon weapon in Instantiate(RightWeapon, data.mainRig.transform).GetComponentsInChildren<RangeWeapon>(true)) weapon.connectedData = data;
            World.Active.GetOrCreateManager<TeamSystem>().AddUnitToTeam(unit, team, false);
            Debug.Log("spawned: " + name + " on " + team + " at " + position);
        }

        static Rigidbody Rig(GameObject parent, string name, Vector3 localPosition, float size)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            go.AddComponent<Collider>().size = Vector3.one * size;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<TeamColor>();
            return go.AddComponent<Rigidbody>();
        }
    }
}

namespace Landfall.TABS.AI.Components
{
    public struct Team { public int Value; }
}

namespace Landfall.TABS.AI.Components.Tags
{
    public struct HasTargetTag { public Entity Target; }
}

namespace Landfall.TABS.AI.Systems
{
    public class TeamSystem
    {
        readonly Dictionary<Team, List<Unit>> units = new Dictionary<Team, List<Unit>>(), winUnits = new Dictionary<Team, List<Unit>>();

        static List<Unit> Of(Dictionary<Team, List<Unit>> lists, Team team)
        {
            if (!lists.TryGetValue(team, out List<Unit> list)) lists[team] = list = new List<Unit>();
            return list;
        }

        public List<Unit> GetAllUnits()
        {
            var all = new List<Unit>();
            foreach (List<Unit> list in units.Values) all.AddRange(list);
            return all;
        }

        /// <summary>The live list: it changes as units join, die or leave the team.</summary>
        public List<Unit> GetWinConditionTeamUnits(Team team) => Of(winUnits, team);

        internal void AddUnitToTeam(Unit unit, Team team, bool ignoreWinCondition)
        {
            Of(units, team).Add(unit);
            if (!ignoreWinCondition) Of(winUnits, team).Add(unit);
        }

        internal void RemoveUnitFromTeam(Unit unit, Team team)
        {
            Of(units, team).Remove(unit);
            Of(winUnits, team).Remove(unit);
        }
    }
}

namespace Landfall.TABS.GameMode
{
    public class GameModeService
    {
        public BaseGameMode CurrentGameMode { get; set; } = new BaseGameMode();
    }

    public class BaseGameMode
    {
        public WinConditionPropagator WinConditionPropagator { get; } = new WinConditionPropagator();
    }

    public class WinConditionPropagator
    {
        Team? winner;

        /// <summary>Names the winner once, when Red or Blue is the only one of the two with units left.</summary>
        public void OnUnitDied(Unit unit)
        {
            TeamSystem teams = World.Active.GetOrCreateManager<TeamSystem>();
            bool red = teams.GetWinConditionTeamUnits(Team.Red).Count > 0, blue = teams.GetWinConditionTeamUnits(Team.Blue).Count > 0;
            if (winner != null || red == blue) return;
            winner = red ? Team.Red : Team.Blue;
            Debug.Log("winner: " + winner);
        }
    }
}

namespace TFBGames
{
    /// <summary>Placeholder: the plug-in imports this namespace and uses nothing in it.</summary>
    internal static class TFBGamesNamespace { }
}

public class RigidbodyHolder : MonoBehaviour
{
    public Rigidbody[] AllRigs;
}

/// <summary>Pulls the unit's rigs down harder than plain gravity while it is enabled.</summary>
public class GravityHandler : MonoBehaviour
{
    public float extraGravity = 5f;
    void Update()
    {
        foreach (Rigidbody rig in GetComponentInChildren<RigidbodyHolder>().AllRigs)
            if (rig.useGravity && !rig.isKinematic) rig.velocity += Vector3.down * extraGravity * Time.deltaTime;
    }
}

public class MultipleWeaponHandler : WeaponHandler { }

[Serializable]
public class UnitColorInstance
{
    public string colorName;
    public Color color;
    public float currentValue;
}

public class UnitColorHandler : MonoBehaviour
{
    public List<UnitColorInstance> colors = new List<UnitColorInstance>();

    public void SetColor(UnitColorInstance instance, float value)
    {
        instance.currentValue = value;
        colors.Add(instance);
        UpdateColors();
    }

    public void UpdateColors()
    {
        foreach (TeamColor color in GetComponentsInChildren<TeamColor>(true)) color.Paint(colors);
    }
}
