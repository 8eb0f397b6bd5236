// Stand-in for the game's Unity.Entities library: entities, a world holding its managers, an entity
// manager that stores component data per entity, and the GameObjectEntity that ties a unit to its entity.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Entities
{
    public readonly record struct Entity(int Index, int Version)
    {
        public static Entity Null => default;
    }

    public class World
    {
        readonly Dictionary<Type, object> managers = new Dictionary<Type, object>();
        public static World Active { get; set; } = new World();

        public T GetOrCreateManager<T>() where T : class, new()
        {
            if (!managers.TryGetValue(typeof(T), out object manager)) managers[typeof(T)] = manager = new T();
            return (T)manager;
        }
    }

    public class EntityManager
    {
        readonly Dictionary<(Entity, Type), object> data = new Dictionary<(Entity, Type), object>();
        int last;

        internal Entity CreateEntity() => new Entity(++last, 1);
        /// <summary>
        /// Both setters add the component to an entity that lacks it, where Unity.Entities throws
        /// for a component the entity does not have.
        /// </summary>
        public void SetSharedComponentData<T>(Entity entity, T componentData) where T : struct => data[(entity, typeof(T))] = componentData;
        internal T GetSharedComponentData<T>(Entity entity) where T : struct => GetComponentData<T>(entity);
        public bool HasComponent<T>(Entity entity) => data.ContainsKey((entity, typeof(T)));
        public T GetComponentData<T>(Entity entity) where T : struct => (T)data[(entity, typeof(T))];
        public void SetComponentData<T>(Entity entity, T componentData) where T : struct => data[(entity, typeof(T))] = componentData;
    }

    public class GameObjectEntity : MonoBehaviour
    {
        public EntityManager EntityManager { get; internal set; }
        public Entity Entity { get; internal set; }
    }
}
