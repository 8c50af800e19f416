using UnityEngine;
using System.Collections.Generic;

namespace Inventory
{
    /// <summary>
    /// The items a character has equipped, one per item definition.
    /// </summary>
    public class Equipment : MonoBehaviour
    {
        public List<GameItem> equippedItems = new List<GameItem>();

        public void Equip(GameItem item)
        {
            equippedItems.RemoveAll(equipped => equipped.baseItem == item.baseItem);
            equippedItems.Add(item);
        }
    }
}
