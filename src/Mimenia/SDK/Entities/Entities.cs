/*
 * Keeps entities by name; GetEntity returns null for an unknown name, where the dictionary's own
 * indexer would throw KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public class Entity
    {
        public GameObject ViewGameObject;
    }

    /// <summary>
    /// The player's entities by name.
    /// </summary>
    public class EntityList : Dictionary<string, Entity>
    {
        public Entity GetEntity(string name)
        {
            return TryGetValue(name, out var entity) ? entity : null;
        }
    }
}
