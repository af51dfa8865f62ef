// Stand-in for the maker's Cyladex serial-port library, which can't be had here.
// Only the members ClsCom uses; it does the real I/O on the device file named by IRGEN_PORT.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Cyladex
{
    public enum Parity { Disable }

    public enum StopBits { One }

    public class CommPort
    {
        public string PortName = Environment.GetEnvironmentVariable("IRGEN_PORT") ?? "/dev/ttyS0";
        public int BaudRate;
        public int ByteSize;
        public Parity Parity;
        public StopBits StopBits;
        public int ReadTimeout;     // ms
        FileStream Input, Output;   // apart: Mono's FileStream buffers at least 8 bytes, and writes read ones back

        public bool Opened
        {
            get { return Input != null; }
        }

        // applies the line settings, then opens the device file
        public void Open()
        {
            ProcessStartInfo Stty = new ProcessStartInfo("stty", "-F " + PortName + " " + BaudRate + " cs" + ByteSize
                + " -parenb -cstopb raw -echo min 0 time 0");
            Stty.UseShellExecute = false;
            Process.Start(Stty).WaitForExit();
            Input = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            Output = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        public void Close()
        {
            if (Input != null)
            {
                Input.Dispose();
                Output.Dispose();
                Input = null;
            }
        }

        public void Send(byte[] Data)
        {
            if (Input != null)
            {
                Output.Write(Data, 0, Data.Length);
                Output.Flush();
            }
        }

        // the bytes that arrived, at most Max, after waiting at most ReadTimeout ms
        public byte[] Read(int Max)
        {
            byte[] Data = new byte[Max];
            int Count = 0;
            DateTime End = DateTime.Now.AddMilliseconds(ReadTimeout);
            while (DateTime.Now < End)
            {
                if (Input != null && (Count = Input.Read(Data, 0, Max)) > 0)
                {
                    break;
                }
                Thread.Sleep(1);
            }
            Array.Resize(ref Data, Count);
            return Data;
        }
    }
}
