/*
 * Tracks the player's items by id. Get creates an item with count zero the first time an id is
 * asked for, so Gems and AddItem never meet a missing id. The gem id comes from the shared
 * ItemDatabase instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Items
{
    public enum StatisticTag { BTAPP }

    public enum ProcessMethod { LEVELUP }

    public class Item
    {
        public string id;
        public int count;

        public Item(string id, int count)
        {
            this.id = id;
            this.count = count;
        }
    }

    public class ItemDatabase
    {
        public static ItemDatabase instance = new ItemDatabase();

        /// <summary>
        /// The id of the gems, the currency rewards are paid in.
        /// </summary>
        public string bankCurrencyId = "gems";
    }

    /// <summary>
    /// The player's items by id.
    /// </summary>
    public class Inventory
    {
        readonly Dictionary<string, Item> items = new Dictionary<string, Item>();

        public Item Gems
        {
            get { return Get(ItemDatabase.instance.bankCurrencyId); }
        }

        public void AddItem(string id, int count, GameObject from, StatisticTag tag, ProcessMethod method)
        {
            // On an empty inventory, adding 10 gems first creates the gems item at 0 through Get,
            // which leaves its count at 10.
            Get(id).count += count;
        }

        Item Get(string id)
        {
            if (!items.TryGetValue(id, out var item))
            {
                items[id] = item = new Item(id, 0);
            }
            return item;
        }
    }
}
