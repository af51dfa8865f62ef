using System;
using System.Text;
using System.Resources;

namespace IR_generator
{
    // data for each supported amplifier, with table of texts in serialisable array
    [Serializable]
    public class ClsAmpData
    {

        public string Name;       // name of amplifier
        public int[] SourceType = new int[8];  // type of source
        public int Flasher;       // flasher setting
        public bool Active;       // is this amplifier active for this ir module
        /// <summary>
        /// Rows stay null until a constructor fills them: the parameterless constructor leaves all
        /// 13 null, while ClsAmpData(int) gives each row four default codes.
        /// </summary>
        public ClsIrCode[][] Codes = new ClsIrCode[13][];   // ir codes this amplifier
                                                            // for command key 11,12, keyboard,no output code
                                                            // and hex codes from 0000 to 0010

        public ClsSrcData[] IntSrcData = new ClsSrcData[8];  // list of matrix sources, noname if unused

        /// <summary>
        /// A NonSerialized field comes back null after deserialization, because the formatter does
        /// not run this constructor. SrcText is stored, so the texts read back are the ones saved
        /// in the file.
        /// </summary>
        [NonSerialized]
        public ResourceManager RmTxt;
        public string[] SrcText = new string[3];
        public ClsAmpData()
        {
            RmTxt = new ResourceManager("IR_generator.Resources.IRSoftRes", typeof(FrmMain).Assembly);

            SrcText[0] = RmTxt.GetString("NOT_AVAILABLE");
            SrcText[1] = RmTxt.GetString("INTERNAL");
            SrcText[2] = RmTxt.GetString("EXTERNAL");
        }

        // Initialize Amplifier data for a specific Amplifier number. Default values
        public ClsAmpData(int Nr) 
        {
            // Nr is zero-based, so amplifier 0 is named "AMPLIFIER 1".
            Name = "AMPLIFIER " + Convert.ToString(Nr + 1);
            for (int i = 0; i < 8; i++)
            {
                SourceType[i] = 0;
                IntSrcData[i] = new ClsSrcData();
                IntSrcData[i].CreateIntName(i);
            }
            Flasher = 1;
            Active = false;
            for (int i = 0; i < 13; i++)
            {
                Codes[i] = new ClsIrCode[4];
                for (int j = 0; j < 4; j++)
                {
                    Codes[i][j] = new ClsIrCode();
                }
            }
        }

        //copy all values from this object to destination object
        public void CopyTo(ClsAmpData Dest)
        {
            Dest.Name = this.Name;
            Dest.Active = this.Active;
            Dest.Flasher = this.Flasher;
            // Values go into Dest's existing array, so Dest.SourceType must hold at least 8
            // entries. The two objects keep separate arrays.
            for (int i = 0; i < 8; i++)
            {
                Dest.SourceType[i] = this.SourceType[i];
            }
            // Codes and sources are rebuilt rather than shared, so later edits to Dest's codes or
            // sources do not reach this object.
            Dest.Codes = CopyCodes(this.Codes);
            // Null source entries stay null. A non-null entry must have a non-null TDSType, since
            // it is cloned without a check.
            Dest.IntSrcData = Array.ConvertAll(this.IntSrcData, Src => Src == null ? null : new ClsSrcData { Name = Src.Name, Flasher = Src.Flasher, TDSType = (string[])Src.TDSType.Clone(), Codes = CopyCodes(Src.Codes) });
        }

        // a value copy of a table of ir codes
        static ClsIrCode[][] CopyCodes(ClsIrCode[][] Codes)
        {
            // Null rows stay null, but every entry in a non-null row must be non-null, because
            // C.Brand is read without a check. Code bytes are cloned and a null Code stays null.
            return Array.ConvertAll(Codes, Row => Row == null ? null : Array.ConvertAll(Row, C => new ClsIrCode(C.Brand, C.Model, C.Description, C.Code == null ? null : (byte[])C.Code.Clone(), C.Freq)));
        }
    }
}
