/*
 * Holds one serializable source record: a name, a flasher value defaulting to 1, eight fixed type
 * labels and a 14-by-4 grid of IR codes. The constructor fills every grid slot, and the two naming
 * methods set Name from a prefix and a one-based number.
 */
namespace IR_generator
{
    using System;

    [Serializable]
    public class ClsSrcData
    {
        /// <summary>
        /// Jagged array of 14 rows; the constructor gives each row four new ClsIrCode objects, so
        /// no slot starts null.
        /// </summary>
        public ClsIrCode[][] Codes = new ClsIrCode[14][];
        public int Flasher;
        public string Name;
        public string[] TDSType = new string[8];

        public ClsSrcData()
        {
            this.TDSType[0] = "FM";
            this.TDSType[1] = "CD";
            this.TDSType[2] = "TAPE";
            this.TDSType[3] = "VIDEO";
            this.TDSType[4] = "AUX";
            this.TDSType[5] = "SRC6";
            this.TDSType[6] = "SRC7";
            this.TDSType[7] = "SRC8";
            this.Name = "";
            this.Flasher = 1;
            for (int i = 0; i < 14; i++)
            {
                this.Codes[i] = new ClsIrCode[4];
                for (int j = 0; j < 4; j++)
                {
                    this.Codes[i][j] = new ClsIrCode();
                }
            }
        }

        public void CreateExtName(int Nr)
        {
            // Nr is zero-based, so Nr 0 gives "EXTSOURCE 1".
            this.Name = "EXTSOURCE " + Convert.ToString(Nr + 1);
        }

        public void CreateIntName(int Nr)
        {
            this.Name = "INTSOURCE " + Convert.ToString(Nr + 1);
        }
    }
}
