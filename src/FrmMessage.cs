/*
 * A fixed dialog with no control box, centred on the screen, that holds a text label and a
 * progress bar stepped round by the timer. The timer is not started here; once enabled, it ticks
 * every 100 ms.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IR_generator
{
    // small progress window shown while the interface works
    public class FrmMessage : Form
    {
        public Label LblProgress = new Label();
        public Timer TmrProgress = new Timer();
        public int Val;
        ProgressBar PrgProgress = new ProgressBar();

        public FrmMessage()
        {
            Text = "IR generator";
            ClientSize = new Size(320, 70);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            LblProgress.SetBounds(10, 10, 300, 20);
            PrgProgress.SetBounds(10, 38, 300, 20);
            Controls.Add(LblProgress);
            Controls.Add(PrgProgress);
            TmrProgress.Interval = 100;
            TmrProgress.Tick += TmrProgress_Tick;
        }

        // advances the progress bar, starting again when it is full
        void TmrProgress_Tick(object sender, EventArgs e)
        {
            // Val runs from 0 to Maximum and then back to 0; with the bar's default Maximum of
            // 100, one round takes 101 ticks, about ten seconds.
            Val = (Val + 1) % (PrgProgress.Maximum + 1);
            PrgProgress.Value = Val;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not one of the form's controls, so it is disposed of here.
                TmrProgress.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
