/*
 * Pairs a display name with an arbitrary data object, such as an item for a list.
 */
namespace IR_generator
{
    public class LstData
    {
        public object Data;
        public string Name;

        public LstData()
        {
            this.Name = "";
            // Data defaults to a boxed zero, not null.
            this.Data = 0;
        }

        public LstData(string ItemName, object ItemData)
        {
            this.Name = ItemName;
            this.Data = ItemData;
        }

        /// <summary>
        /// Text formatting of the item shows its Name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
