using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Cyladex;
using IR_generator;
using Xunit;

// two socat pseudo-terminal pairs: the interface stand-in on the one, nothing on the other
public class Lines : IDisposable
{
    public string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    public byte[] Heard = Encoding.ASCII.GetBytes("IR code from a remote");
    Process[] Helpers = new Process[3];

    public Lines()
    {
        File.WriteAllBytes(Dir + "/code", Heard);
        Helpers[0] = Start("socat", "pty,raw,echo=0,link=" + Dir + "/pc pty,raw,echo=0,link=" + Dir + "/device");
        Helpers[1] = Start("socat", "pty,raw,echo=0,link=" + Dir + "/pc2 pty,raw,echo=0,link=" + Dir + "/device2");
        // socat creates the link files only once its terminals exist, so nothing goes on until
        // both are there.
        while (!File.Exists(Dir + "/device") || !File.Exists(Dir + "/device2"))
        {
            Thread.Sleep(100);
        }
        Helpers[2] = Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IrGenDevice.exe") + " " + Dir + "/device " + Dir + "/code");
    }

    static Process Start(string FileName, string Arguments)
    {
        return Process.Start(new ProcessStartInfo(FileName, Arguments) { UseShellExecute = false });
    }

    // the main window, its port on the given end
    public FrmMain Open(string Port)
    {
        // The window's constructor opens its port, so the variable must name the end before the
        // window is created.
        Environment.SetEnvironmentVariable("IRGEN_PORT", Dir + "/" + Port);
        return new FrmMain();
    }

    public void Dispose()
    {
        foreach (Process Helper in Helpers)
        {
            Helper.Kill();
        }
    }
}

public class InterfaceTests : IClassFixture<Lines>
{
    Lines Lines;

    public InterfaceTests(Lines Lines)
    {
        this.Lines = Lines;
    }

    [Theory]
    [InlineData("Record", "")]
    [InlineData("Record 455 kHz", "455")]
    public void RecordedCodeIsStoredAndPlayed(string Item, string Freq)
    {
        FrmMain Main = Lines.Open("pc");
        // Tag 3;0;1;2;3 is slot 2.3 of the second external source, where the recorded code is
        // expected.
        Main.SelectTag(new NodeTag(3, 0, 1, 2, 3));
        ConfigTests.Click(Main, "Code", Item);
        Assert.Equal(Main.RmTxt.GetString("received_code"), Main.LblStatus.Text);
        Assert.Equal(Lines.Heard, Main.IrGen.SrcData[1].Codes[2][3].Code);
        Assert.Equal(Freq, Main.IrGen.SrcData[1].Codes[2][3].Freq);
        Assert.Equal("Code 2.3: " + Lines.Heard.Length + " bytes", Main.TrvConfig.SelectedNode.Text);
        ConfigTests.Click(Main, "Code", "Test");
        Assert.Equal("ok", Main.LblStatus.Text);
    }

    [Theory]
    [InlineData("Code", "Store in interface", "ok")]
    [InlineData("Code", "Send key", "ok")]
    [InlineData("Interface", "Xantech connected", "ok")]
    [InlineData("Interface", "Test interface", "ok")]
    [InlineData("Interface", "Version", "STAND-IN V1.0")]
    [InlineData("Interface", "Address", "1")]
    [InlineData("Interface", "Reset", "ok")]
    public void InterfaceCarriesOutTheCommand(string Menu, string Item, string Result)
    {
        FrmMain Main = Lines.Open("pc");
        // Amplifier 0's slot 0.0 holds 5 bytes in the default TDS 14045 configuration, so Store
        // and Test have a code to send.
        Main.SelectTag(new NodeTag(1, 0, 0, 0, 0));
        ConfigTests.Click(Main, Menu, Item);
        Assert.Equal(Result, Main.LblStatus.Text);
    }

    [Fact]
    public void NoInterfaceGivesNoAnswer()
    {
        // Nothing listens at the other end of pc2, so every command gets no answer.
        FrmMain Main = Lines.Open("pc2");
        string NoAnswer = Main.RmTxt.GetString("no_answer_from_interface");
        Main.SelectTag(new NodeTag(1, 0, 0, 0, 0));
        foreach (string Item in new[] { "Record", "Test" })
        {
            ConfigTests.Click(Main, "Code", Item);
            Assert.Equal(NoAnswer, Main.LblStatus.Text);
        }
        foreach (string Item in new[] { "Test interface", "Version", "Address", "Reset" })
        {
            ConfigTests.Click(Main, "Interface", Item);
            Assert.Equal(NoAnswer, Main.LblStatus.Text);
        }
        ConfigTests.Click(Main, "Interface", "Xantech connected");
        Assert.Equal("failed", Main.LblStatus.Text);
    }

    [Fact]
    public void SlotWithoutCodeOrTooLongIsNotSent()
    {
        FrmMain Main = Lines.Open("pc");
        // Slot 0.1 is empty in the default configuration.
        Main.SelectTag(new NodeTag(1, 0, 0, 0, 1));
        ConfigTests.Click(Main, "Code", "Test");
        Assert.Equal(Main.RmTxt.GetString("select_code"), Main.LblStatus.Text);
        ConfigTests.Click(Main, "Code", "Store in interface");
        Assert.Equal(Main.RmTxt.GetString("select_code"), Main.LblStatus.Text);
        // A code of 256 bytes is expected to be refused before anything is sent.
        Main.IrGen.AmpData[0].Codes[0][1].Code = new byte[256];
        ConfigTests.Click(Main, "Code", "Test");
        Assert.Equal(Main.RmTxt.GetString("code_to_long"), Main.LblStatus.Text);
    }

    // an interface that answers the ping, then "ER", a short version or nothing
    [Theory]
    [InlineData("Code", "Test", "ER", "IR_code_not_sent_IR_generator_error")]
    [InlineData("Code", "Test", null, "IR_code_not_sent_check_connections")]
    [InlineData("Interface", "Version", "VSTAND-IN V1.", "No Interface found")]
    [InlineData("Interface", "Address", "ER", "No Interface found")]
    public void FailedCommandShowsWhy(string Menu, string Item, string Answer, string Text)
    {
        // The test holds the device end of the second pair itself; the 100 ms read timeout lets
        // the loop notice Running soon after it is cleared.
        CommPort Device = new CommPort { PortName = Lines.Dir + "/device2", BaudRate = 9600, ByteSize = 8, ReadTimeout = 100 };
        Device.Open();
        bool Running = true;
        Thread Responder = new Thread(() =>
        {
            while (Running)
            {
                byte[] Got = Device.Read(500);
                // A read starting with 'P' is the ping and is always answered OK; anything else
                // gets Answer, or no reply when Answer is null.
                if (Got.Length > 0 && (Got[0] == 'P' || Answer != null))
                {
                    Device.Send(Encoding.ASCII.GetBytes(Got[0] == 'P' ? "OK" : Answer));
                }
            }
        });
        Responder.Start();
        FrmMain Main = Lines.Open("pc2");
        Main.SelectTag(new NodeTag(1, 0, 0, 0, 0));
        ConfigTests.Click(Main, Menu, Item);
        Running = false;
        Responder.Join();
        Device.Close();
        // ResourceManager.GetString returns null for a name it lacks, so plain text such as "No
        // Interface found" is compared as it stands.
        Assert.Equal(Main.RmTxt.GetString(Text) ?? Text, Main.LblStatus.Text);
    }
}
