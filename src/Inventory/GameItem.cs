namespace Inventory
{
    /// <summary>
    /// One item: its definition, with a quality and a level of its own.
    /// </summary>
    public class GameItem
    {
        public enum Quality
        {
            Junk,
            Poor,
            Worn,
            Plain,
            Common,
            Sound,
            Fine,
            Superior,
            Rare,
            Exceptional,
            Masterwork,
            Unique
        }

        public int id;
        public ItemDefinition baseItem;
        public Quality quality = Quality.Common;
        public int itemLevel = 1;

        public GameItem(int id, ItemDefinition definition)
        {
            this.id = id;
            baseItem = definition;
        }
    }
}
