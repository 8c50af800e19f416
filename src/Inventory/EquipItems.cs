/*
 * On start, builds a randomly rolled item for each configured ID, equips it on this object's
 * Equipment component (adding one if missing), then removes itself.
 */
using UnityEngine;
using System;

namespace Inventory
{
    /// <summary>
    /// Equip items.
    /// </summary>

    [UnityEngine.AddComponentMenu("NGUI/Examples/Equip Items")]
    public class EquipItems : MonoBehaviour
    {
        /// <summary>
        /// Item IDs.
        /// </summary>
        public int[] itemIds;

        private void Start()
        {
            // A null or empty list skips straight to self-removal, so no Equipment is added.
            if (this.itemIds != null && this.itemIds.Length > 0)
            {
                Equipment equipment = base.GetComponent<Equipment>();
                if (equipment == null)
                {
                    equipment = base.gameObject.AddComponent<Equipment>();
                }
                // Integer Random.Range excludes its maximum, so quality falls in 0 to 11.
                int qualityLevels = 12;
                for (int i = 0, imax = this.itemIds.Length; i < imax; i++)
                {
                    int itemId = this.itemIds[i];
                    ItemDefinition equipInfo = ItemDatabase.FindById(itemId);
                    if (equipInfo != null)
                    {
                        GameItem item = new GameItem(itemId, equipInfo);
                        item.quality = (GameItem.Quality)UnityEngine.Random.Range(0, qualityLevels);
                        item.itemLevel = 
				NGUITools.RandomRange(equipInfo.minItemLevel, equipInfo.maxItemLevel);
                        equipment.Equip(item);

                    }
                    else
                    {
                        // Only this ID is skipped; later IDs still equip.
                        UnityEngine.Debug.LogWarning("Can't resolve the item ID of " + itemId);
                    }
                }
            }
            // Reached on every path, so the setup runs once.
            UnityEngine.Object.Destroy(this);
        }
    }
}
