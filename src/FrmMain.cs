/*
 * Builds the main window, holds the current configuration (IrGen) and the serial link to the
 * interface (Com), and sends each menu command through them. A command on a code first turns the
 * selected tree node's NodeTag into a ClsIrCode slot, then calls Com and shows Com's answer in the
 * status bar. Commands that change the configuration call FillTree, which rebuilds every node and
 * selects the previous node again by its tag line. NewConfig or OpenFile replace the
 * configuration, and SaveFile writes it with BinaryFormatter. On closing, the selected node's tag
 * line is written to a file, and the next window selects that node again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace IR_generator
{
    // main window: the configuration's tree, its menus and a status bar for results
    public class FrmMain : Form
    {
        public ResourceManager RmTxt = new ResourceManager("IR_generator.Resources.IRSoftRes", typeof(FrmMain).Assembly);
        public ClsCom Com;
        public ClsIrGen IrGen;
        public TreeView TrvConfig = new TreeView();
        public ToolStripStatusLabel LblStatus = new ToolStripStatusLabel();
        // where the selected node is kept from one run to the next
        string SelectedFile = Path.Combine(Application.LocalUserAppDataPath, "SelectedNode.txt");

        public FrmMain()
        {
            Text = "IR generator";
            ClientSize = new Size(500, 600);
            TrvConfig.Dock = DockStyle.Fill;
            TrvConfig.HideSelection = false;
            MenuStrip MnuMain = new MenuStrip();
            MnuMain.Items.Add(new ToolStripMenuItem("&File", null,
                new ToolStripMenuItem("New TDS 1404&1", null, (s, e) => NewConfig(14041)),
                new ToolStripMenuItem("New TDS 1404&5", null, (s, e) => NewConfig(14045)),
                new ToolStripMenuItem("&Open...", null, MnuOpen_Click),
                new ToolStripMenuItem("&Save...", null, MnuSave_Click),
                new ToolStripMenuItem("E&xit", null, (s, e) => Close())));
            MnuMain.Items.Add(new ToolStripMenuItem("&Edit", null,
                new ToolStripMenuItem("&Amplifier...", null, (s, e) => EditAmp())));
            MnuMain.Items.Add(new ToolStripMenuItem("&Code", null,
                new ToolStripMenuItem("&Record", null, (s, e) => RecordCode(false)),
                new ToolStripMenuItem("Record &455 kHz", null, (s, e) => RecordCode(true)),
                new ToolStripMenuItem("&Test", null, (s, e) => TestCode()),
                new ToolStripMenuItem("&Store in interface", null, (s, e) => StoreCode()),
                new ToolStripMenuItem("Send &key", null, (s, e) => SendKey())));
            MnuMain.Items.Add(new ToolStripMenuItem("&Interface", null,
                new ToolStripMenuItem("&Test interface", null, (s, e) => ShowResult(Com.TestInterface())),
                new ToolStripMenuItem("&Version", null, (s, e) => ShowResult(Com.GetVersion())),
                new ToolStripMenuItem("&Address", null, (s, e) => ShowResult(Com.GetAdres())),
                new ToolStripMenuItem("&Reset", null, (s, e) => ShowResult(Com.ResetInt())),
                new ToolStripMenuItem("&Xantech connected", null, (s, e) => ShowResult(Com.PC_XANTECH(((ToolStripMenuItem)s).Checked))) { CheckOnClick = true }));
            StatusStrip StsMain = new StatusStrip();
            StsMain.Items.Add(LblStatus);
            // Windows Forms docks controls in reverse order of adding, so the Fill-docked tree,
            // added first, is laid out last and takes only the room the menu and status strips
            // leave.
            Controls.Add(TrvConfig);
            Controls.Add(MnuMain);
            Controls.Add(StsMain);
            MainMenuStrip = MnuMain;

            // The port is opened here, so the tests choose it by setting IRGEN_PORT before
            // creating the window.
            Com = new ClsCom(this);
            Com.ReOpen();
            // Every window starts from a new TDS 14045 configuration, and the saved tag is looked
            // up in that tree; a tag that names no node in it leaves nothing selected.
            NewConfig(14045);
            if (File.Exists(SelectedFile))
            {
                SelectTag(new NodeTag(File.ReadAllText(SelectedFile)));
            }
        }

        // stops the interface and closes the port on leaving
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (Com.PortOK)
            {
                Com.StopInt();
            }
            Com.Close();
            // With a source node or nothing selected, the file from the last run stays as it was.
            NodeTag Tag = SelectedTag();
            if (Tag != null)
            {
                File.WriteAllText(SelectedFile, Tag.ToString());
            }
            base.OnFormClosing(e);
        }

        public void ShowResult(string Result)
        {
            LblStatus.Text = Result;
        }

        public void ShowResult(bool Result)
        {
            ShowResult(Result ? "ok" : "failed");
        }

        // the code slot the tag points at, and the flasher it is played through
        ClsIrCode Slot(NodeTag Tag, out int Flasher)
        {
            // Tag.Type picks the slot: 1 is one of the amplifier's own codes, played through the
            // amplifier's flasher; 2 is a code of the amplifier's internal source SrcNr; any other
            // type is a code of external source SrcNr, whose tags carry AmpNr 0, so AmpData[0] is
            // looked up but not used. For example, 3;0;1;2;3 gives IrGen.SrcData[1].Codes[2][3]
            // and SrcData[1].Flasher.
            ClsAmpData Amp = IrGen.AmpData[Tag.AmpNr];
            ClsSrcData Src = Tag.Type == 2 ? Amp.IntSrcData[Tag.SrcNr] : IrGen.SrcData[Tag.SrcNr];
            Flasher = Tag.Type == 1 ? Amp.Flasher : Src.Flasher;
            return (Tag.Type == 1 ? Amp.Codes : Src.Codes)[Tag.Item][Tag.Code];
        }

        // the selected code slot; null, with the select_code text shown, when none is selected
        NodeTag SelectedSlot()
        {
            NodeTag Tag = SelectedTag();
            if (Tag == null || Tag.Type == 0)
            {
                ShowResult(RmTxt.GetString("select_code"));
                return null;
            }
            return Tag;
        }

        // records a code from the remote control into the selected slot
        void RecordCode(bool Carrier455)
        {
            NodeTag Tag = SelectedSlot();
            if (Tag == null)
            {
                return;
            }
            string Answer = Com.RecordCode(Carrier455);
            // Com.RecordCode answers with a status word or with the received code, one char per
            // byte; only these four answers are shown as they are, and any other string is stored
            // as the code.
            if (Answer == "ok" || Answer == "timeOut" || Answer == "error" || Answer == RmTxt.GetString("no_answer_from_interface"))
            {
                ShowResult(Answer);
                return;
            }
            int Flasher;
            ClsIrCode Code = Slot(Tag, out Flasher);
            // Each char is cut to its low 8 bits, so the tests' 21-character answer becomes a
            // 21-byte code.
            Code.Code = Array.ConvertAll(Answer.ToCharArray(), c => (byte)c);
            Code.Freq = Carrier455 ? "455" : "";
            FillTree();
            ShowResult(RmTxt.GetString("received_code"));
        }

        // plays the selected slot's code through its flasher
        void TestCode()
        {
            NodeTag Tag = SelectedSlot();
            if (Tag != null)
            {
                int Flasher;
                ClsIrCode Code = Slot(Tag, out Flasher);
                // A null code from an empty slot and a code that is too long are passed on
                // unchanged; the tests expect Com.TestCode to answer with the select_code and
                // code_to_long texts. The flasher number is cut to one byte.
                ShowResult(Com.TestCode((byte)Flasher, Code.Code, Code.Freq));
            }
        }

        // stores the selected slot's code in the interface
        void StoreCode()
        {
            NodeTag Tag = SelectedSlot();
            if (Tag != null)
            {
                int Flasher;
                byte[] Code = Slot(Tag, out Flasher).Code;
                if (Code == null)
                {
                    ShowResult(RmTxt.GetString("select_code"));
                }
                else
                {
                    ShowResult(Com.PC_SAVETOI2C(Code));
                }
            }
        }

        // edits the selected amplifier's settings on a copy
        void EditAmp()
        {
            NodeTag Tag = SelectedTag();
            if (Tag == null || Tag.Type != 0)
            {
                return;
            }
            // The dialog works on a copy, so Cancel leaves the amplifier untouched; the tests show
            // that CopyTo also copies the codes and internal sources rather than sharing them.
            ClsAmpData Copy = new ClsAmpData();
            IrGen.AmpData[Tag.AmpNr].CopyTo(Copy);
            using (FrmAmp Frm = new FrmAmp(Copy))
            {
                if (Frm.ShowDialog(this) == DialogResult.OK)
                {
                    // The copy goes back into the existing object rather than replacing it, so
                    // every reference to this ClsAmpData stays valid.
                    Copy.CopyTo(IrGen.AmpData[Tag.AmpNr]);
                    FillTree();
                }
            }
        }

        // sends the selected key to the module
        void SendKey()
        {
            NodeTag Tag = SelectedSlot();
            if (Tag != null)
            {
                // Only the tag's Item and AmpNr are sent, so every slot of one item row sends the
                // same key; Item is cut to 16 bits and AmpNr to 8.
                ShowResult(Com.SendCmd(8, 1000, (ushort)Tag.Item, (byte)Tag.AmpNr));
            }
        }

        public void NewConfig(int TDSNr)
        {
            IrGen = new ClsIrGen(TDSNr);
            FillTree();
        }

        public void OpenFile(string FileName)
        {
            using (FileStream Stream = File.OpenRead(FileName))
            {
                BinaryFormatter Formatter = new BinaryFormatter();
                // The binder maps the type names stored in a file to the current classes; in the
                // tests, a file that names its types in another assembly loads and gets its TDS
                // from its first amplifier code.
                Formatter.Binder = new Vers1ToVers2Bind();
                // IrGen is replaced only after deserializing succeeds, so a file that fails, such
                // as one holding another program's type (SerializationException in the tests),
                // leaves the configuration and the tree unchanged and passes the exception to the
                // caller.
                IrGen = (ClsIrGen)Formatter.Deserialize(Stream);
            }
            FillTree();
        }

        public void SaveFile(string FileName)
        {
            using (FileStream Stream = File.Create(FileName))
            {
                new BinaryFormatter().Serialize(Stream, IrGen);
            }
        }

        void MnuOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog Dlg = new OpenFileDialog())
            {
                if (Dlg.ShowDialog(this) == DialogResult.OK)
                {
                    OpenFile(Dlg.FileName);
                }
            }
        }

        void MnuSave_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog Dlg = new SaveFileDialog())
            {
                if (Dlg.ShowDialog(this) == DialogResult.OK)
                {
                    SaveFile(Dlg.FileName);
                }
            }
        }

        // the tag of the selected node; null when none, or a source, is selected
        public NodeTag SelectedTag()
        {
            return TrvConfig.SelectedNode == null ? null : TrvConfig.SelectedNode.Tag as NodeTag;
        }

        // selects the node whose tag is written as Tag's line
        public void SelectTag(NodeTag Tag)
        {
            // Nodes are matched by the text of their tags, not by reference, because FillTree
            // makes new tags each time; when no node matches, SelectedNode becomes null.
            TrvConfig.SelectedNode = FindTag(TrvConfig.Nodes, Tag.ToString());
        }

        TreeNode FindTag(TreeNodeCollection Nodes, string Line)
        {
            foreach (TreeNode Node in Nodes)
            {
                // The search goes depth first, each parent before its children; source nodes have
                // no tag and are passed over, but their children are still searched, and the first
                // match wins.
                TreeNode Found = Node.Tag != null && Node.Tag.ToString() == Line ? Node : FindTag(Node.Nodes, Line);
                if (Found != null)
                {
                    return Found;
                }
            }
            return null;
        }

        // draws the configuration's tree again, keeping the selected node
        public void FillTree()
        {
            // Clearing the nodes drops the selection, so its tag is taken now and its line is
            // found again after the rebuild.
            NodeTag Keep = SelectedTag();
            TrvConfig.BeginUpdate();
            TrvConfig.Nodes.Clear();
            for (int a = 0; a < IrGen.AmpCount; a++)
            {
                ClsAmpData Amp = IrGen.AmpData[a];
                TreeNode AmpNode = TrvConfig.Nodes.Add(Amp.Name);
                AmpNode.Tag = new NodeTag(0, a, 0, 0, 0);
                // An amplifier whose first code row is null has no codes or internal sources of
                // its own and stays a bare node; the four TDS 14041 amplifiers have no children,
                // while the 14045 XANTECH node gets 13 rows of 4 slots plus 8 source nodes, 60
                // children in all.
                if (Amp.Codes[0] != null)
                {
                    AddCodes(AmpNode, Amp.Codes, 1, a, 0);
                    for (int s = 0; s < 8; s++)
                    {
                        AddCodes(AmpNode.Nodes.Add(Amp.IntSrcData[s].Name), Amp.IntSrcData[s].Codes, 2, a, s);
                    }
                }
            }
            for (int s = 0; s < 8; s++)
            {
                AddCodes(TrvConfig.Nodes.Add(IrGen.SrcData[s].Name), IrGen.SrcData[s].Codes, 3, 0, s);
            }
            TrvConfig.EndUpdate();
            if (Keep != null)
            {
                SelectTag(Keep);
            }
        }

        // a node per code slot, its text showing whether it holds a code
        void AddCodes(TreeNode Parent, ClsIrCode[][] Codes, int Type, int AmpNr, int SrcNr)
        {
            // Nodes are added row by row, so slot i.j is child i times the row length plus j; with
            // rows of 4, slot 1.3 is child 7.
            for (int i = 0; i < Codes.Length; i++)
            {
                for (int j = 0; j < Codes[i].Length; j++)
                {
                    // Every slot object must exist, since its Code is read here; only Code itself
                    // may be null, and it is then shown as empty.
                    byte[] Code = Codes[i][j].Code;
                    TreeNode Node = Parent.Nodes.Add("Code " + i + "." + j + ": " + (Code == null ? "empty" : Code.Length + " bytes"));
                    Node.Tag = new NodeTag(Type, AmpNr, SrcNr, i, j);
                }
            }
        }
    }
}
