/*
 * xUnit tests that create FrmMain directly, use its menus as a user would, and check the
 * configuration it holds and the tree it draws. They cover new configurations for both TDS
 * numbers, saving and opening files (including ones written with other type names), editing an
 * amplifier through its dialog, keeping the selected node between runs, and reading tag lines
 * back. Tests run one at a time, since every window reads and writes the same selected-node file
 * and the interface tests set a process-wide port variable.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using IR_generator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConfigTests
{
    // clicks an item of the main window's menu, as a user does
    internal static void Click(FrmMain Main, string Menu, string Item)
    {
        // Mnemonic ampersands are removed before comparing, so "&Open..." matches "Open..."; First
        // throws when no item matches, which fails the test.
        ToolStripMenuItem Top = Main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(m => m.Text.Replace("&", "") == Menu);
        Top.DropDownItems.OfType<ToolStripMenuItem>().First(m => m.Text.Replace("&", "") == Item).PerformClick();
    }

    [Fact]
    public void NewConfigurationsGiveTheirTrees()
    {
        FrmMain Main = new FrmMain();
        Click(Main, "File", "New TDS 14041");
        Assert.Equal("14041", Main.IrGen.TDS);
        // TDS 14041 has four amplifiers without codes of their own, followed by the eight external
        // sources, each with 14 rows of 4 slots.
        Assert.Equal(4 + 8, Main.TrvConfig.Nodes.Count);
        Assert.Empty(Main.TrvConfig.Nodes[0].Nodes);
        Assert.Equal("EXTSOURCE 1", Main.TrvConfig.Nodes[4].Text);
        Assert.Equal(14 * 4, Main.TrvConfig.Nodes[4].Nodes.Count);

        Click(Main, "File", "New TDS 14045");
        TreeNode Xantech = Main.TrvConfig.Nodes[0];
        Assert.Equal(1 + 8, Main.TrvConfig.Nodes.Count);
        Assert.Equal("XANTECH", Xantech.Text);
        // XANTECH's children are its own 13 rows of 4 slots followed by its 8 internal sources, so
        // INTSOURCE 1 is child 52 and INTSOURCE 8 is child 59, whose last slot has the tag line
        // type 2, amplifier 0, source 7, row 13, slot 3.
        Assert.Equal(13 * 4 + 8, Xantech.Nodes.Count);
        Assert.Equal("Code 0.0: 5 bytes", Xantech.Nodes[0].Text);
        Assert.Equal("Code 0.1: empty", Xantech.Nodes[1].Text);
        Assert.Equal("INTSOURCE 1", Xantech.Nodes[52].Text);
        Assert.Equal("2;0;7;13;3", Xantech.Nodes[59].LastNode.Tag.ToString());
    }

    [Fact]
    public void SavedConfigurationOpensAgain()
    {
        string FileName = Path.GetTempFileName();
        FrmMain Main = new FrmMain();
        Main.IrGen.SrcData[2].Codes[1][3].Code = new byte[] { 9, 8, 7, 6, 5, 4 };
        Main.SaveFile(FileName);
        Click(Main, "File", "New TDS 14041");
        Main.OpenFile(FileName);
        Assert.Equal("14045", Main.IrGen.TDS);
        Assert.Equal("XANTECH", Main.TrvConfig.Nodes[0].Text);
        // Root 3 is the third external source, after XANTECH and two others, and slot 1.3 is its
        // child 1 * 4 + 3 = 7.
        Assert.Equal("Code 1.3: 6 bytes", Main.TrvConfig.Nodes[3].Nodes[7].Text);

        // a file that holds another program's data is refused
        using (FileStream Stream = File.Create(FileName))
        {
            // Serialized without a binder, this type keeps its own test-assembly name, which
            // OpenFile refuses.
            new BinaryFormatter().Serialize(Stream, new OldIrGen());
        }
        Assert.Throws<SerializationException>(() => Main.OpenFile(FileName));
    }

    // a configuration as an older version wrote it: no TDS, its types in another assembly
    [Serializable]
    class OldIrGen
    {
        public int AmpCount;
        public bool[] ExtSource;
        public ClsAmpData[] AmpData;
        public ClsSrcData[] SrcData;
    }

    class OldBinder : SerializationBinder
    {
        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // Writes OldIrGen under ClsIrGen's name and puts every type in that assembly, so the
            // file names its types as another assembly would.
            assemblyName = "Cyladex.DBcore.RSSettings";
            typeName = serializedType == typeof(OldIrGen) ? typeof(ClsIrGen).FullName : serializedType.FullName;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            throw new NotSupportedException();
        }
    }

    [Theory]
    [InlineData(14041)]
    [InlineData(14045)]
    public void OldFileGetsItsTdsFromTheFirstAmplifierCode(int TDSNr)
    {
        ClsIrGen Gen = new ClsIrGen(TDSNr);
        string FileName = Path.GetTempFileName();
        using (FileStream Stream = File.Create(FileName))
        {
            BinaryFormatter Formatter = new BinaryFormatter();
            Formatter.Binder = new OldBinder();
            Formatter.Serialize(Stream, new OldIrGen { AmpCount = Gen.AmpCount, ExtSource = Gen.ExtSource, AmpData = Gen.AmpData, SrcData = Gen.SrcData });
        }
        FrmMain Main = new FrmMain();
        // The file has no TDS field, so the number has to come from the amplifier codes copied
        // from a real configuration.
        Main.OpenFile(FileName);
        Assert.Equal(TDSNr.ToString(), Main.IrGen.TDS);
        Assert.Equal(Gen.AmpCount + 8, Main.TrvConfig.Nodes.Count);
    }

    // edits the selected amplifier through the dialog, as a user does
    static void EditAmp(FrmMain Main, Action<FrmAmp> Edit)
    {
        // ShowDialog blocks until the dialog closes, so the edit runs from a timer whose ticks are
        // handled by the dialog's own message loop; the timer disposes of itself on the first tick
        // that finds the dialog, so Edit runs only once.
        Timer TmrUser = new Timer { Interval = 100, Enabled = true };
        TmrUser.Tick += (s, e) =>
        {
            FrmAmp Frm = Application.OpenForms.OfType<FrmAmp>().FirstOrDefault();
            if (Frm != null)
            {
                TmrUser.Dispose();
                Edit(Frm);
            }
        };
        Click(Main, "Edit", "Amplifier...");
    }

    [Fact]
    public void AmplifierSettingsAreEditedOnACopy()
    {
        FrmMain Main = new FrmMain();
        Click(Main, "File", "New TDS 14041");
        ClsAmpData Amp = Main.IrGen.AmpData[1];
        // Edit Amplifier does nothing unless an amplifier node is selected.
        Main.SelectTag(new NodeTag(0, 1, 0, 0, 0));
        EditAmp(Main, Frm =>
        {
            Frm.TxtName.Text = "KITCHEN";
            Frm.ChkActive.Checked = true;
            Frm.NumFlasher.Text = "3";
            for (int i = 0; i < 8; i++)
            {
                Frm.CmbSource[i].SelectedIndex = i % 3;
            }
            Frm.BtnOk.PerformClick();
        });
        // Amp was taken before the edit and still sees the changes, because OK copies the dialog's
        // copy back into the same object.
        Assert.Equal("KITCHEN", Main.TrvConfig.Nodes[1].Text);
        Assert.True(Amp.Active);
        Assert.Equal(3, Amp.Flasher);
        Assert.Equal(new[] { 0, 1, 2, 0, 1, 2, 0, 1 }, Amp.SourceType);

        EditAmp(Main, Frm =>
        {
            // Source 3 got type 2 in the first edit, which its list shows as External.
            Assert.Equal("External", Frm.CmbSource[2].Text);
            Frm.TxtName.Text = "HALL";
            Frm.CancelButton.PerformClick();
        });
        Assert.Equal("KITCHEN", Amp.Name);

        // the copy holds its own codes and sources
        ClsAmpData Xantech = new ClsIrGen(14045).AmpData[0];
        ClsAmpData Copy = new ClsAmpData();
        Xantech.CopyTo(Copy);
        Copy.Codes[0][0].Code[0] = 9;
        Copy.IntSrcData[0].Codes[0][0] = null;
        Assert.Equal(1, Xantech.Codes[0][0].Code[0]);
        Assert.NotNull(Xantech.IntSrcData[0].Codes[0][0]);
    }

    [Fact]
    public void SelectedNodeIsKeptToTheNextRun()
    {
        FrmMain Main = new FrmMain();
        // Showing the window creates it, which Close needs in order to raise FormClosing and so
        // write the file that the next window reads.
        Main.Show();
        Main.SelectTag(new NodeTag(2, 0, 3, 1, 2));
        Main.Close();
        Assert.Equal("2;0;3;1;2", new FrmMain().SelectedTag().ToString());
    }

    [Theory]
    [InlineData("2;0;3;13;2", "2;0;3;13;2")]
    [InlineData("7;1;2;3;4", "0;0;0;0;0")]
    public void NodeTagReadsItsLineBack(string Line, string Read)
    {
        // A line whose type is 7 reads back as all zeros, the tag of the first amplifier node.
        Assert.Equal(Read, new NodeTag(Line).ToString());
    }
}
