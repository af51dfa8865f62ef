using System;
using System.Linq;

namespace IR_generator
{
    public class NodeTag
    {
        public Int32 Type;
        public Int32 AmpNr;
        public Int32 SrcNr;
        public Int32 Item;
        public Int32 Code;

        // null constructor
        /// <summary>
        /// NodeTag constructor
        /// </summary>
        /// use as follows: NodeTag NodeTag_name = NodeTag([parameters]);
        public NodeTag()
        {
            Type = 0;
            AmpNr = 0;
            SrcNr = 0;
            Item = 0;
            Code = 0;
        }

        // constructor
        /// <summary>
        /// NodeTag constructor
        /// </summary>
        /// use as follows: NodeTag NodeTag_name = NodeTag([parameters]);
        public NodeTag(Int32 Type, Int32 AmpNr, Int32 SrcNr, Int32 Item, Int32 Code)
        {
            this.Type = Type;
            this.AmpNr = AmpNr;
            this.SrcNr = SrcNr;
            this.Item = Item;
            this.Code = Code;
        }

        // constructor of node object from a line read back from a file
        /// <summary>
        /// NodeTag constructor
        /// </summary>
        /// use as follows: NodeTag NodeTag_name = NodeTag([parameters]);
        public NodeTag(String Line)
        {
            String[] Fields = Line.Split(';');

            // Fields are parsed as 16-bit values, so a number outside -32768..32767 throws
            // OverflowException even though the members are Int32, and an empty field throws
            // FormatException.
            Type = Convert.ToInt16(Fields[0]);

            // A Type outside 0..3 gives an all-zero tag, and the other fields are never read, so a
            // short line is accepted here.
            if (Type < 0 || Type > 3)
            {
                Type = 0;
                AmpNr = 0;
                SrcNr = 0;
                Item = 0;
                Code = 0;
                return;
            }

            // With a valid Type, a line of fewer than five fields throws IndexOutOfRangeException.
            AmpNr = Convert.ToInt16(Fields[1]);
            SrcNr = Convert.ToInt16(Fields[2]);
            Item = Convert.ToInt16(Fields[3]);
            Code = Convert.ToInt16(Fields[4]);

        }

        // Function to convert an object of class NodeTag to a string format for writing to disk. 
        /// <summary>
        /// ToString convertion.
        /// </summary>
        public override string ToString()
        {
            // Field order and the ';' separator must match the Line constructor, which reads this
            // string back.
            return Type + ";" + AmpNr + ";" + SrcNr + ";" + Item + ";" + Code;
        }
    }
}
