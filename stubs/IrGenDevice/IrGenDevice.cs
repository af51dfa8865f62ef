// Stand-in for the IR generator's interface, a device that can't be had here.
// usage: mono IrGenDevice.exe <port> [code-file]
// Answers the frames ClsCom sends on <port>, until it is ended, and prints a line for each command;
// a record command is answered with the bytes of code-file, the code "heard" from the remote control.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyladex;

namespace IrGenDevice
{
    static class Program
    {
        static CommPort Port = new CommPort();

        static void Main(string[] args)
        {
            byte[] Heard = args.Length > 1 ? File.ReadAllBytes(args[1]) : null;
            Port.PortName = args[0];
            Port.BaudRate = 9600;
            Port.ByteSize = 8;
            Port.Open();
            Console.WriteLine("interface stand-in on " + args[0]);
            while (true)
            {
                List<byte> Start = Block(1);
                if (Start.Count == 0)
                {
                    continue;
                }
                if (Start[0] == 'P' && Block(1).SequenceEqual(new byte[] { (byte)'*' }))
                {
                    Answer("OK", "ping");
                    continue;
                }
                // bytes that start no frame are passed over
                List<byte> Frame = Start[0] == 'T' ? Block(1) : null;
                if (Frame == null || Frame.Count == 0 || Frame[0] < 4)
                {
                    continue;
                }
                Frame.InsertRange(0, Start);
                Frame.AddRange(Block(Frame[1] - 2));
                if (Frame.Count < Frame[1])
                {
                    continue;
                }
                if (Frame.Take(Frame.Count - 1).Sum(b => b) % 256 != Frame[Frame.Count - 1])
                {
                    Answer("ER", "wrong sum");
                    continue;
                }
                Handle(Frame, Heard);
            }
        }

        static void Handle(List<byte> Frame, byte[] Heard)
        {
            switch (Frame[2])
            {
                case 0:
                    Console.WriteLine("record, " + Carrier(Frame[3]) + (Heard == null ? ": no key pressed" : ": " + Heard.Length + " bytes heard"));
                    if (Heard != null)
                    {
                        Port.Send(Heard);
                    }
                    break;
                case 2:
                    Answer("OK", "save to I2C");
                    List<byte> Code = Block(4096);
                    Answer(Code.Sum(b => b) % 256 == Frame[5] ? "OK" : "ER", "stored " + Code.Count + " bytes");
                    break;
                case 3:
                    Answer("OK", "play on flasher " + (Frame[3] & 0x7f) + ", " + Carrier(Frame[3]) + ", " + Frame[4] + " bytes");
                    List<byte> Data = Block(256);
                    Answer(Data.Count >= Frame[4] && Data.Take(Frame[4]).Sum(b => b) % 256 == Frame[5] ? "OK" : "ER", "played " + Data.Count + " byte block");
                    break;
                case 4:
                    Answer("OK", "stop");
                    break;
                case 7:
                    Answer("OK", "Xantech " + (Frame[3] == 1 ? "connected" : "disconnected"));
                    break;
                case 8:
                    Answer("OK", "command " + (Frame[3] * 256 + Frame[4]) + ", " + Frame[5]);
                    break;
                case 9:
                    Answer("OK", "test chip " + Frame[3]);
                    break;
                case 10:
                    Console.WriteLine("version");
                    Port.Send(Encoding.ASCII.GetBytes("VSTAND-IN V1.0\x01"));
                    break;
                case 11:
                    Answer("OK", "reset");
                    break;
                default:
                    Answer("ER", "unknown command " + Frame[2]);
                    break;
            }
        }

        static string Carrier(byte Flags)
        {
            return (Flags & 0x80) != 0 ? "455 kHz" : "38 kHz";
        }

        static void Answer(string Text, string Done)
        {
            Console.WriteLine(Done + ": " + Text);
            Port.Send(Encoding.ASCII.GetBytes(Text));
        }

        // at most Count bytes: waits a second for the first, then reads until a pause
        static List<byte> Block(int Count)
        {
            List<byte> Got = new List<byte>();
            byte[] Part;
            Port.ReadTimeout = 1000;
            while (Got.Count < Count && (Part = Port.Read(Count - Got.Count)).Length > 0)
            {
                Got.AddRange(Part);
                Port.ReadTimeout = 100;
            }
            return Got;
        }
    }
}
