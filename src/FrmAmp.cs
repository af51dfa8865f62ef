/*
 * Shows an amplifier's name, active flag, flasher number and the type of each of its eight sources
 * in a fixed-size dialog, and writes them into the ClsAmpData it was given only when OK is
 * clicked. FrmMain.EditAmp passes in a copy and copies it back only on DialogResult.OK, so Cancel,
 * which just closes with DialogResult.Cancel, leaves the configuration unchanged. The controls are
 * public so that tests can fill them in and press OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IR_generator
{
    // dialog for an amplifier's settings, edited on a copy
    public class FrmAmp : Form
    {
        public ClsAmpData Amp;
        public TextBox TxtName = new TextBox();
        public CheckBox ChkActive = new CheckBox();
        public NumericUpDown NumFlasher = new NumericUpDown();
        public ComboBox[] CmbSource = new ComboBox[8];
        public Button BtnOk = new Button();

        public FrmAmp(ClsAmpData Amp)
        {
            this.Amp = Amp;
            Text = "Amplifier";
            ClientSize = new Size(260, 340);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            TxtName.Text = Amp.Name;
            ChkActive.Checked = Amp.Active;
            // NumericUpDown's default range is 0 to 100, and a stored Flasher outside Minimum and
            // Maximum makes this setter throw ArgumentOutOfRangeException.
            NumFlasher.Value = Amp.Flasher;
            AddRow(0, "Name", TxtName);
            AddRow(1, "Active", ChkActive);
            AddRow(2, "Flasher", NumFlasher);
            for (int i = 0; i < 8; i++)
            {
                CmbSource[i] = new ComboBox();
                CmbSource[i].DropDownStyle = ComboBoxStyle.DropDownList;
                // Every list holds the same three choices, item k carrying k as its data, so
                // SelectedIndex and the stored source type are the same number; a SourceType
                // outside 0 to 2 makes SelectedIndex throw.
                for (int k = 0; k < 3; k++)
                {
                    CmbSource[i].Items.Add(new LstData(Amp.SrcText[k], k));
                }
                CmbSource[i].SelectedIndex = Amp.SourceType[i];
                AddRow(3 + i, "Source " + (i + 1), CmbSource[i]);
            }
            BtnOk.Text = "OK";
            BtnOk.SetBounds(90, 305, 75, 25);
            BtnOk.Click += BtnOk_Click;
            Button BtnCancel = new Button();
            BtnCancel.Text = "Cancel";
            BtnCancel.DialogResult = DialogResult.Cancel;
            BtnCancel.SetBounds(175, 305, 75, 25);
            Controls.Add(BtnOk);
            Controls.Add(BtnCancel);
            AcceptButton = BtnOk;
            CancelButton = BtnCancel;
        }

        void AddRow(int Row, string Caption, Control Ctl)
        {
            Label LblCaption = new Label();
            LblCaption.Text = Caption;
            LblCaption.SetBounds(10, 10 + Row * 26, 80, 20);
            // Row r's label sits at y = 10 + 26r and its control two pixels higher; the last
            // source row, 10, ends at 8 + 260 + 22 = 290, above the buttons at 305.
            Ctl.SetBounds(100, 8 + Row * 26, 150, 22);
            Controls.Add(LblCaption);
            Controls.Add(Ctl);
        }

        // writes the settings back into the copy
        void BtnOk_Click(object sender, EventArgs e)
        {
            Amp.Name = TxtName.Text;
            Amp.Active = ChkActive.Checked;
            // Mono's NumericUpDown may drop the first edit of its text: hand the text on again
            string Typed = NumFlasher.Text;
            NumFlasher.Text = "";
            NumFlasher.Text = Typed;
            // Value is read only after the text has been handed on again, so a number typed into
            // the box reaches Flasher, as the test's "3" shows.
            Amp.Flasher = (int)NumFlasher.Value;
            for (int i = 0; i < 8; i++)
            {
                Amp.SourceType[i] = (int)((LstData)CmbSource[i].SelectedItem).Data;
            }
            // Setting DialogResult closes the modal dialog and makes ShowDialog return OK to the
            // caller.
            DialogResult = DialogResult.OK;
        }
    }
}
