using System;

namespace IR_generator
{
    // one IR code slot: the code's bytes and where it comes from
    [Serializable]
    public class ClsIrCode
    {
        public string Brand;
        public string Model;
        public string Description;
        public byte[] Code;     // null when the slot holds no code
        public string Freq;     // carrier: "455" for 455 kHz, else 38 kHz

        /// <summary>
        /// Every field stays null, so a slot made this way holds no code.
        /// </summary>
        public ClsIrCode()
        {
        }

        /// <summary>
        /// Keeps the given array itself, not a copy, so later changes to that array show in this
        /// slot.
        /// </summary>
        public ClsIrCode(string Brand, string Model, string Description, byte[] Code, string Freq)
        {
            this.Brand = Brand;
            this.Model = Model;
            this.Description = Description;
            this.Code = Code;
            this.Freq = Freq;
        }
    }
}
