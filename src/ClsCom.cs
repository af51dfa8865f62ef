/*
 * Drives an infrared generator interface over a serial port: it opens the port, pings the device
 * and exchanges short framed commands to record, play back, store and test IR codes, and to ask
 * for version, address, reset and stop. Command frames start with 'T', then the frame length, a
 * command number and optional data, and end with the sum of the earlier bytes modulo 256. Every
 * exchange goes through SndToIrGen, which sends a frame and turns the reply into "ok", "timeOut",
 * "error" or the raw reply text. Most public commands call InitIrGen first, which pings and may
 * switch the shared Baud field and reopen the port, so the working rate carries over to later
 * calls. A FrmMessage window shows progress and is kept responsive with Application.DoEvents.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Cyladex;
using System.Resources;

namespace IR_generator
{
    public class ClsCom
    {
        /// <summary>
        /// Set by ReOpen and Close from the port state; no method here checks it before sending.
        /// </summary>
        public bool PortOK;
        /// <summary>
        /// Owning main form; TestCode takes its failure texts from this form's resource manager
        /// instead of its own.
        /// </summary>
        FrmMain My;
        public CommPort ComLib = new CommPort();
        /// <summary>
        /// Current baud rate; starts at 9600 and is toggled between 9600 and 19200 by InitIrGen
        /// when a ping gets no answer, then applied by ReOpen.
        /// </summary>
        int Baud;
        // on serialize the resourcemanager cannot be de-serialized. So leave it out
        [NonSerialized]
        public ResourceManager RmTxt;
        public ClsCom(FrmMain parent)
        {
            RmTxt = new ResourceManager("IR_generator.Resources.IRSoftRes", typeof(FrmMain).Assembly);
            My = parent;
            PortOK = false;
            Baud = 9600;

        }

        /// <summary>
        /// Finalizer closes the port as a last resort and swallows any exception, since an
        /// exception thrown from a finalizer would end the process.
        /// </summary>
        ~ClsCom()
        {
            try
            {
                ComLib.Close();

            }
            catch
            { }
        }

        public void Close()
        {
            ComLib.Close();
            PortOK = false;
        }

        /// <summary>
        /// Reopens at the current Baud with 8 data bits, no parity and one stop bit; the 10 ms read
        /// timeout keeps each Read short. PortOK is then taken from Opened, so an Open that fails
        /// without throwing still leaves PortOK false.
        /// </summary>
        public void ReOpen()
        {
            try
            {
                ComLib.Close();
                ComLib.BaudRate = Baud;
                ComLib.ByteSize = 8;
                ComLib.Parity = Parity.Disable;
                ComLib.StopBits = StopBits.One;
                ComLib.ReadTimeout = 10;
                ComLib.Open();
            }
            catch (Exception )
            {
                PortOK = false;
            }

            if (ComLib.Opened)
            {
                PortOK = true;
            }
            else
            {
                PortOK = false;
            }

        }

        /// <summary>
        /// Asks the interface to learn a code from a remote: after a ping it waits 2 s, prompts the
        /// user and allows 30 s for the reply. SndToIrGen's result is returned unchanged, so a
        /// captured code comes back as raw text of 5 or more characters, otherwise as "ok",
        /// "timeOut" or "error".
        /// </summary>
        public string RecordCode(bool Carrier455)
        {
            //application.doevents resulteert in tamelijk lange wachttijd. Deze lege msgbox is de oplossing
            FrmMessage fm = new FrmMessage();
            fm.LblProgress.Text = RmTxt.GetString("connecting_to_interface");
            fm.Show();
            Application.DoEvents();

            if (!InitIrGen()) 
            {
                fm.Close();
                fm.Dispose();
                return RmTxt.GetString("no_answer_from_interface");
            }

            string Check;
            byte[] Send = new byte[5];
            // Start cyladex message
            Send[0] = Convert.ToByte('T');
            // lengte van bericht
            Send[1] = 5;
            // opdracht record ir code
            Send[2] = 0;
            // lengte data
            if (Carrier455)
            {
                // Bit 7 of the data byte selects the 455 carrier; the checksum then is 84+5+0+128
                // = 217.
                Send[3] = 0x80;
            }
            else
            {
                Send[3] = 0x00;
            }
            // checksum
            Send[4] = Convert.ToByte(Send[0] + Send[1] + Send[2] + Send[3]);

            System.Threading.Thread.Sleep(2000);
            fm.TmrProgress.Enabled = true;
            fm.LblProgress.Text = RmTxt.GetString("press_remote_control_nownow");
            Application.DoEvents();

        
            Check = SndToIrGen(Send, 30000);
            fm.LblProgress.Text = RmTxt.GetString("received_code");
            Application.DoEvents();
            fm.Close();
            fm.Dispose();
            return Check;
        }

        /// <summary>
        /// Sends store command 2 with the sum of the code bytes, then, after "ok", the code bytes
        /// themselves as an unframed payload of exact length. No ping is sent first, so the port
        /// must already be talking to the interface at the right baud rate.
        /// </summary>
        public bool PC_SAVETOI2C(byte[] IRcode)
        {
            byte[] Send = new byte[7];
            byte CodeSum = 0;
            // Start cyladex message
            Send[0] = Convert.ToByte('T');
            // lengte van bericht
            Send[1] = 7;
            Send[2] = 2;
            // lengte data
            Send[3] = 0;
            Send[4] = 0;
            for (int i = 0; i < IRcode.Length; i++)
            {
                // Running sum kept within one byte; for code {200, 100} it goes 200, then 300 %
                // 256 = 44.
                CodeSum = Convert.ToByte((CodeSum + IRcode[i]) % 256);
            }
            Send[5] = CodeSum;
            // checksum
            Send[6] = Convert.ToByte((Send[0] + Send[1] + Send[2] + Send[3] + Send[4] + Send[5]) % 256);
            string Check = SndToIrGen(Send, 5000);
            if (Check == "ok")
            {

                // send the IR code data
                Send = new byte[IRcode.Length];
                for (int i = 0; i < Send.Length; i++)
                {
                    Send[i] = IRcode[i];
                }

                Check = SndToIrGen(Send, 10000);
                System.Threading.Thread.Sleep(100);
                if (Check == "ok")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // IR Generator handles flasher1 bit data for 455 carrier
        //LUCHTERH,   4 flasher 1
        //ANALOGCON,  4 flasher 1 
        //GIRA,       1 flasher 1
        //SOUNDMAST,  2 flasher 1
        public string TestCode(byte flasher, byte[] IRcode, string Freq)
        {

            // Checks run in this order: ping, null code, then length, so a missing interface is
            // reported before a missing code.
            if (!InitIrGen())
            {
                return RmTxt.GetString("no_answer_from_interface");
            }
            if (IRcode == null) return RmTxt.GetString("select_code");
            if (IRcode.Length > 255)
            {
                // The length must fit the single length byte in Send[4].
                return RmTxt.GetString("code_to_long");         // max size in eeprom
            }

            string Check = "";
            byte[] Send = new byte[7];
            byte CodeSum = 0;
            // Start cyladex message
            Send[0] = Convert.ToByte('T');
            // lengte van bericht
            Send[1] = 7;
            // opdracht playback ir code
            Send[2] = 3;
            // lengte data
            if (Freq == "455")
            {
                // Bit 7 marks the 455 carrier and the lower bits carry the flasher, so flasher 1
                // gives 129; with code {1,2,3} the header becomes 84, 7, 3, 129, 3, 6 with
                // checksum 232.
                Send[3] = Convert.ToByte(flasher | 128);
            }
            else
            {
                Send[3] = flasher;
            }
            Send[4] = Convert.ToByte(IRcode.Length);
            for (int i = 0; i < IRcode.Length; i++)
            {
                CodeSum = Convert.ToByte((CodeSum + IRcode[i]) % 256);
            }
            Send[5] = CodeSum;
            // checksum
            Send[6] = Convert.ToByte((Send[0] + Send[1] + Send[2] + Send[3] + Send[4] + Send[5]) % 256);
            // The header gets 1 s; only after "ok" is the code itself sent.
            Check = SndToIrGen(Send, 1000);
            Console.WriteLine(Check);
            if (Check.ToLower() == "ok")
            {

                // send the IR code data
                Send = new byte[256];
                // The payload buffer is always 256 bytes, so a shorter code is followed by zero
                // bytes.
                for (int i = 0; i < IRcode.Length; i++)
                {
                    Send[i] = IRcode[i];
                }

                Check = SndToIrGen(Send, 10000);
                Console.WriteLine("antw");
                if (Check == "ok")
                {
                    return "ok";
                }
                else
                {
                    // The same reply maps to a different text here than after the header, so the
                    // caller can tell which phase failed.
                    if (Check == "error")
                    {
                        return My.RmTxt.GetString("IR_code_not_recorded_try_again");
                    }
                    else if (Check == "timeOut")
                    {
                        return My.RmTxt.GetString("IR_code_not_sent_check_connections");
                    }
                    else
                    {
                        return My.RmTxt.GetString("unknown_problem");
                    }
                }
            }
            else
            {
                if (Check == "error")
                {
                    return My.RmTxt.GetString("IR_code_not_sent_IR_generator_error");
                }
                else if (Check == "timeOut")
                {
                    return My.RmTxt.GetString("IR_code_not_sent_check_connections");
                }
                else
                {
                    return My.RmTxt.GetString("unknown_problem");
                }
                
            }
        }

        /// <summary>
        /// Command 7 with data byte 1 or 0; for true the checksum is 84+5+7+1 = 97. Returns false
        /// both when the ping fails and when the reply is not "ok".
        /// </summary>
        public bool PC_XANTECH(bool xantechAansluiten)
        {
            // als het scherm niet gemaakt is, zou PortOK wel op true staan
            if (InitIrGen())
            {
                byte[] Send = new byte[5];
                // Start cyladex message
                Send[0] = Convert.ToByte('T');
                // lengte van bericht
                Send[1] = 5;
                // opdracht pc_xantech
                Send[2] = 7;
                // lengte data
                if (xantechAansluiten)
                {
                    Send[3] = 1;
                }
                else
                {
                    Send[3] = 0;
                }
                // checksum
                Send[4] = Convert.ToByte((Send[0] + Send[1] + Send[2] + Send[3]) % 256);
                string Check = SndToIrGen(Send, 1000);
                if (Check == "ok")
                {
                    return true;
                }
                else
                {
                   return false;
                }
            }
            else
            {
                return false;
            }
        }

        // toegevoegd 22/01/04 voor communicatie met Windowstoepassing
        public bool SendCmd(byte Commando, double TmO, ushort parm1, byte parm2)
        {
            byte[] Send;
            // Command 8 carries its parameters in a 7-byte frame; every other command goes out as
            // a bare 4-byte frame and parm1 and parm2 are ignored.
            if (Commando == 8)
            {
                Send = new byte[7];
            }
            else
            {
                Send = new byte[4];
            }
            // Start cyladex message
            Send[0] = Convert.ToByte('T');
            // lengte van bericht
            if (Commando == 8)
            {
                Send[1] = 7;
                Send[2] = Commando;
                // parm1 goes high byte first: 300 becomes 1 and 44.
                Send[3] = (byte)(parm1 / 256);
                Send[4] = (byte)(parm1 % 256);
                Send[5] = parm2;
                // Masking with 255 keeps the same low byte as % 256.
                Send[6] = Convert.ToByte((Send[0] + Send[1] + Send[2] + Send[3] + Send[4] + Send[5]) & 255);
            }
            else
            {
                Send[1] = 4;
                // opdracht play
                Send[2] = Commando;

                Send[3] = Convert.ToByte(Send[0] + Send[1] + Send[2]);
            }
            // TmO is in milliseconds and is passed straight to SndToIrGen.
            string Check = SndToIrGen(Send, TmO);
            if (Check == "ok")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //06/09/03 toegevoegd 30/06/04 backup indien geen antwoord op eerste Baud.
        public bool InitIrGen()
        {
            // The ping is the two bytes 'P','*' without length or checksum. Up to four tries of
            // 250 ms are made from the current Baud; after each miss the rate is toggled and the
            // port reopened, so each rate is tried twice, such as 9600, 19200, 9600, 19200, and
            // the rate that answered stays in Baud.
            string Antw = "";
            byte[] Send = new byte[2];
            Send[0] = Convert.ToByte('P');      // replaced PrgI2C Init character by ping, not to confuse with internal PC software functions
            Send[1] = Convert.ToByte('*');

            for (int i = 0; i < 4; i++)
            {
                Antw = SndToIrGen(Send, 250);
                if (Antw == "ok")
                {
                    break;
                }
                else
                {
                    if (Baud == 9600)
                    {
                        Baud = 19200;
                    }
                    else
                    {
                        Baud = 9600;
                    }
                    ReOpen();
                }
            }

            if (Antw == "ok")
            {
                    return true;
            }
            else
            {
                    return false;
            }
        }


        // tussenfunctie om snellere turbo te leveren bij korte antwoord, waarbij wel gevraagd
        // op tubo met timeout >10ms
        public string SndToIrGen(byte[] MsgToSnd, double TmO_mSec)
        {
            // Up to three attempts. Each resends the frame and reads in 500 ms calls, appending
            // bytes to Antwoord and pausing 10 ms while data keeps coming; only when a read
            // returns nothing is the collected text checked, and a reply starting with "OK" or
            // "ER", or of 5 or more bytes, ends the attempt.
            int Count = 0;
            bool TimedOut = false;
            bool Completed;
            long StartCntr;
            string AntwStr = "";
            byte[] Antwoord = new byte[512];

            for (int i = 0; i < 3; i++)
            {
                byte[] Ch_Read;
                ComLib.Send(MsgToSnd);

                try
                {
                    StartCntr = DateTime.Now.Ticks;
                    Count = 0;
                    TimedOut = false;
                    Completed = false;
                    do
                    {

                        Ch_Read = ComLib.Read(500); //read all stuff until eop character


                        if (Ch_Read.Length > 0)
                        {
                            for (int x = 0; x < Ch_Read.Length; x++)
                            {
                                Antwoord[Count] = Ch_Read[x];
                                Count++;
                            }
                            System.Threading.Thread.Sleep(10);
                            continue;
                        }
                        else
                        {
                            AntwStr = "";
                            for (int x = 0; x < Count; x++)
                            {
                                AntwStr = AntwStr + ((char)Antwoord[x]).ToString();
                            }
                            Application.DoEvents();
                            if (AntwStr != "")
                            {
                                // A shorter reply that is neither OK nor ER is cleared as text,
                                // but its bytes stay in Antwoord, so later bytes are appended to
                                // them.
                                if (AntwStr.StartsWith("OK") || AntwStr.StartsWith("ER") || Count >= 5)
                                {
                                    Completed = true;
                                }
                                else if (!Completed)
                                {
                                    AntwStr = "";
                                }
                            }
                        }
                        // A tick is 100 ns, so a 250 ms limit is 2,500,000 ticks; the check runs
                        // only after each read, so an attempt can run past the limit by up to one
                        // read.
                        TimedOut = DateTime.Now.Ticks - StartCntr > TimeSpan.TicksPerMillisecond * TmO_mSec;
                    }
                    while (!(TimedOut || Completed));
                }
                catch (Exception ex)
                {
                    // A port exception is only written to the console; the attempt is then judged
                    // on what was gathered so far.
                    Console.WriteLine(ex.Message);
                }

                // "OK..." gives "ok"; a timeout returns "timeOut" at once without resending; 5 or
                // more bytes come back as raw text, such as a version reply. Only a short non-OK
                // reply such as "ER" is resent after 200 ms, and three of those give "error".
                if (AntwStr.StartsWith("OK"))
                {
                    return "ok";
                }
                else
                {
                    if (TimedOut) return "timeOut";
                    if (Count >= 5) return AntwStr;
                    System.Threading.Thread.Sleep(200);
                }
            }
            if (TimedOut) return "timeOut";
            return "error";
        }

        /// <summary>
        /// Pings, then sends test command 9 for chip numbers 1 to 8 with 5 s each; failing chip
        /// numbers are gathered in Error, so failures on chips 3 and 5 give "Errors in 3 5". The
        /// label shows the errors found so far, and fm.Val restarts the progress for each chip.
        /// </summary>
        public string TestInterface()
        {
            FrmMessage fm = new FrmMessage();
            fm.LblProgress.Text = RmTxt.GetString("connecting_to_interface");
            fm.Show();
            Application.DoEvents();
            if (!InitIrGen())
            {
                fm.Close();
                fm.Dispose();
                return RmTxt.GetString("no_answer_from_interface");
            }
            string Check = "";
            string Error = "";
            bool failed = false;
            byte[] Send = new byte[7];
            for (byte i = 1; i <= 8; i++)
            {
                // Start cyladex message
                Send[0] = Convert.ToByte('T');
                // lengte van bericht
                Send[1] = 5;
                // opdracht test interface
                Send[2] = 9;
                // lengte data
                Send[3] = i;
                // checksum
                Send[4] = Convert.ToByte((Send[0] + Send[1] + Send[2] + Send[3]) % 256);
                if (failed)
                {
                    fm.LblProgress.Text = "Testing Chip " + i + "  Errors in " + Error;
                }
                else
                {
                    fm.LblProgress.Text = "Testing Chip " + i;
                }
                fm.TmrProgress.Enabled = true;
                fm.Val = 0;
                Application.DoEvents();

                Check = SndToIrGen(Send, 5000);
                if (Check != "ok")
                {
                    Error = Error + " " + i;
                    failed = true;
                }
            }
            fm.Close();
            fm.Dispose();
            if (failed)
            {
                return "Errors in" + Error;
            }
            else
            {
                return "ok";
            }
        }

        /// <summary>
        /// Command 10; a reply longer than 13 characters yields its characters 1 to 13, skipping
        /// the first. Shorter replies, including "ok", "timeOut" and "error", give "No Interface
        /// found".
        /// </summary>
        public string GetVersion()
        {
            // als het scherm niet gemaakt is, zou PortOK wel op true staan
            if (InitIrGen())
            {
                string Check;
                byte[] Send = new byte[4];
                // Start cyladex message
                Send[0] = Convert.ToByte('T');
                // lengte van bericht
                Send[1] = 4;
                // opdracht ask version
                Send[2] = 10;
                // checksum
                Send[3] = Convert.ToByte((Send[0] + Send[1] + Send[2]) % 256);
                Check = SndToIrGen(Send, 5000);
                if (Check.Length > 13)
                {
                    return Check.Substring(1, 13);
                }
                else
                {
                    return "No Interface found";
                }
            }
            else
            {
                return RmTxt.GetString("no_answer_from_interface");
            }
        }

        /// <summary>
        /// Command 11 after a ping; the reply is returned exactly as SndToIrGen gave it.
        /// </summary>
        public string ResetInt()
        {
            // als het scherm niet gemaakt is, zou PortOK wel op true staan
            if (InitIrGen())
            {
                string Check;
                byte[] Send = new byte[4];
                // Start cyladex message
                Send[0] = Convert.ToByte('T');
                // lengte van bericht
                Send[1] = 4;
                Send[2] = 11;
                // checksum
                Send[3] = Convert.ToByte((Send[0] + Send[1] + Send[2]) % 256);
                Check = SndToIrGen(Send, 1000);
                return Check;
            }
            else
            {
                return "No answer from interface";
            }
        }

        /// <summary>
        /// Command 4 with a 500 ms limit, sent without a ping.
        /// </summary>
        public string StopInt()
        {
            string Check;
            byte[] Send = new byte[4];
            // Start cyladex message
            Send[0] = Convert.ToByte('T');
            // lengte van bericht
            Send[1] = 4;
            // opdracht afsluiten
            Send[2] = 4;
            // checksum
            Send[3] = Convert.ToByte((Send[0] + Send[1] + Send[2]) % 256);
            Check = SndToIrGen(Send, 500);
            return Check;
        }
        
        /// <summary>
        /// Sends the same command 10 as GetVersion, allows 30 s and reads the character at index 14
        /// as a number, so a 15th character with code 3 returns "3".
        /// </summary>
        public string GetAdres()
        {
            // als het scherm niet gemaakt is, zou PortOK wel op true staan
            if (InitIrGen())
            {
                string Check;
                char[] Out;
                byte[] Send = new byte[4];
                // Start cyladex message
                Send[0] = Convert.ToByte('T');
                // lengte van bericht
                Send[1] = 4;
                // opdracht ask version
                Send[2] = 10;
                // checksum
                Send[3] = Convert.ToByte((Send[0] + Send[1] + Send[2]) % 256);
                Check = SndToIrGen(Send, 30000);
                Out = Check.ToCharArray();
                return Out.Length > 14 ? "" + Convert.ToByte(Out[14]) : "No Interface found";
            }
            else
            {
                return RmTxt.GetString("no_answer_from_interface");
            }
        }
    }
}
