/*
 * Holds item definitions in scene components and looks one up by id across every enabled
 * component. Each ItemDatabase is in a shared static list only while it is enabled. FindById walks
 * that list in the order the components were enabled and returns the first definition whose id
 * matches.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Inventory
{
    [System.Serializable]
    public class ItemDefinition
    {
        public int id;
        public string name;
        public int minItemLevel = 1;
        public int maxItemLevel = 50;
    }

    /// <summary>
    /// Item definitions held in the scene; FindById searches every enabled database.
    /// </summary>
    public class ItemDatabase : MonoBehaviour
    {
        public List<ItemDefinition> items = new List<ItemDefinition>();

        private static readonly List<ItemDatabase> databases = new List<ItemDatabase>();

        void OnEnable()
        {
            databases.Add(this);
        }

        void OnDisable()
        {
            databases.Remove(this);
        }

        public static ItemDefinition FindById(int id)
        {
            foreach (ItemDatabase database in databases)
            {
                // List.Find gives null when nothing matches, so the search moves on to the next
                // database. A duplicate id within one database gives its first entry.
                ItemDefinition definition = database.items.Find(item => item.id == id);
                if (null != definition)
                {
                    return definition;
                }
            }
            return null;
        }
    }
}
