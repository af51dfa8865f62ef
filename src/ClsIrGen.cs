/*
 * Holds a whole device configuration: the type code TDS, the amplifier table, the external source
 * table and how many amplifiers are in use. The int constructor builds defaults for type 14041 or
 * 14045, and any other number only sets TDS to "0". Saving and loading go through ISerializable
 * with named entries, and loading accepts files without a TDS entry by guessing the type from the
 * first amplifier's codes. Vers1ToVers2Bind, set as a formatter's binder, resolves the type names
 * in a file against this program's own assembly.
 */
using System;
using System.Windows.Forms;
using System.Resources;

namespace IR_generator
{
    [Serializable]
    public class ClsIrGen : System.Runtime.Serialization.ISerializable 
    {
        public string TDS;
        public ClsAmpData[] AmpData;
        public int AmpCount;
        public ClsSrcData[] SrcData;
        /// <summary>
        /// Neither constructor here sets it, so it stays null unless it is loaded from a file.
        /// </summary>
        public bool[] ExtSource;

        

        public ClsIrGen()
        {
        }

        public ClsIrGen(int TDSNr)
        {
            if (TDSNr == 14041)
            {
                TDS = "14041";
                AmpData = new ClsAmpData[8];
                for (byte i = 0; i < 8; i++)
                {
                    // The parameterless ClsAmpData only loads its resource texts, so these
                    // amplifiers keep null code rows, null source entries and a null name.
                    AmpData[i] = new ClsAmpData();
                }
                SrcData = new ClsSrcData[8];
                for (byte i = 0; i < 8; i++)
                {
                    SrcData[i] = new ClsSrcData();
                    SrcData[i].CreateExtName(i);
                }
                // Four of the eight amplifier slots count as in use for this type.
                AmpCount = 4;
            }
            else if (TDSNr == 14045)
            {
                TDS = "14045";
                AmpData = new ClsAmpData[8];
                for (int i = 0; i < 8; i++)
                {
                    AmpData[i] = new ClsAmpData(i);
                }
                SrcData = new ClsSrcData[8];
                for (int i = 0; i < 8; i++)
                {
                    SrcData[i] = new ClsSrcData();
                    SrcData[i].CreateExtName(i);
                    // All eight inputs of the first amplifier get source type 2, which is index 2
                    // ("EXTERNAL") in ClsAmpData's source texts.
                    AmpData[0].SourceType[i] = 2;
                }
                AmpData[0].Active = true;
                AmpData[0].Name = "XANTECH";
                byte[] code = { 1, 1, 1, 1, 0 };
                // Slot [0][0] of the first amplifier holds a 5-byte code with an empty frequency;
                // loading an older file checks for brand "XANTECH" in this slot.
                AmpData[0].Codes[0][0] = new ClsIrCode("XANTECH", "ZPR68-10", "RS232 (zone 1 to 6)", code, "");
                AmpCount = 1;
            }
            else
            {
                TDS = "0";
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The entry names must match the ones read by the private constructor below.
            info.AddValue("AmpCount", AmpCount, typeof(Int32));
            info.AddValue("ExtSource", ExtSource, typeof(bool[]));
            info.AddValue("AmpData", AmpData, typeof(ClsAmpData[]));
            info.AddValue("SrcData", SrcData, typeof(ClsSrcData[]));
            info.AddValue("TDS", TDS, typeof(String));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        private ClsIrGen(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            AmpCount = (int)info.GetValue("AmpCount", typeof(int));
            ExtSource = (bool[])info.GetValue("ExtSource", typeof(bool[]));
            AmpData = (ClsAmpData[])info.GetValue("AmpData", typeof(ClsAmpData[]));
            SrcData = (ClsSrcData[])info.GetValue("SrcData", typeof(ClsSrcData[]));
            try
            {
                TDS = (string)info.GetValue("TDS", typeof(string));
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                // A file without a TDS entry makes GetValue throw; the type then defaults to 14041
                // unless the first amplifier's first code has brand XANTECH, as in the 14045
                // defaults.
                TDS = "14041";
                if (AmpData[0].Codes[0] != null && AmpData[0].Codes[0][0] != null) 
                {
                    if (AmpData[0].Codes[0][0].Brand == "XANTECH") TDS = "14045";
                }
                // exception occurs if TDS is  not found. Check ac codes to retrieve correct setting

            }
        }

    }

    // special conversion for old data source file. In this old file all namespaces were Cyladex.DBcore.RSSettings
    // it will be replaced by the correct assembly.
    internal sealed class Vers1ToVers2Bind : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            // For each assemblyName/typeName that you want to deserialize to
            // a different type, set typeToDeserialize to the desired type.
            String exeAssembly = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            // The assembly name from the stream is ignored, and typeName is looked up only in the
            // executing assembly.
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, exeAssembly));
            // only this program's own types are read: a file naming any other type is refused
            if (typeToDeserialize == null || typeToDeserialize.Assembly.FullName != exeAssembly)
            {
                throw new System.Runtime.Serialization.SerializationException("Not a configuration type: " + typeName);
            }
            return typeToDeserialize;
        }
    }

}
