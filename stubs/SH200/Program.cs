// Stand-in for the SH-200 device, to run and test the loader without one.
// Usage: SH200 <port number> <serial number> <NORM|BOOT>
// socat makes a pair of pseudo-terminals: one end is linked as COM<port number> in the
// current folder, where the loader opens it; the stand-in answers JALRAREN frames on the other.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SH200
{
    class Program
    {
        static void Main(string[] args)
        {
            string portName = "COM" + args[0];
            string devicePort = Path.Combine(Path.GetTempPath(), "SH200-" + Environment.ProcessId);
            byte[] serialNumber = Convert.FromHexString(args[1]);
            string mode = args[2];
            List<byte> flash = new List<byte>();

            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + portName + " pty,raw,echo=0,link=" + devicePort);
            using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => socat.Kill());
            while (!File.Exists(portName) || !File.Exists(devicePort)) Thread.Sleep(50);

            SerialPort port = new SerialPort(devicePort, 38400, Parity.None, 8, StopBits.One);
            port.NewLine = "\x03";
            port.Open();
            Console.WriteLine("SH-200 " + args[1] + " ready on " + portName + " in " + mode + " mode");

            while (true)
            {
                string frame = port.ReadLine();
                byte[] message = Convert.FromHexString(frame.Substring(frame.IndexOf('\x02') + 1));
                if (message.Length < 7 || !message.AsSpan(0, 4).SequenceEqual(serialNumber) || message.Sum(b => b) % 256 != 0)
                {
                    Console.WriteLine("Ignored frame " + frame.Substring(1));
                    continue;
                }
                byte[] payload = message[5..];
                switch (Convert.ToHexString(payload, 0, 2))
                {
                    case "0201":
                        Console.WriteLine("Check operation mode: " + mode);
                        send_answer(port, serialNumber, [0x02, 0x01, .. Encoding.ASCII.GetBytes(mode)]);
                        break;
                    case "0202":
                        if (mode == "NORM")
                        {
                            mode = "BOOT";
                            Console.WriteLine("Service mode set");
                            break;
                        }
                        flash.Clear();
                        Console.WriteLine("Flash erased");
                        send_answer(port, serialNumber, [0x02, 0x02, (byte)'E', (byte)'C']);
                        break;
                    case "0203":
                        Console.WriteLine("Write " + Convert.ToHexString(payload, 2, 16) + " at 0x" + flash.Count.ToString("X4"));
                        flash.AddRange(payload[2..]);
                        send_answer(port, serialNumber, payload);
                        break;
                    case "0204":
                        File.WriteAllBytes("flash.bin", flash.ToArray());
                        mode = "NORM";
                        Console.WriteLine("Jump to main: " + flash.Count + " bytes written to flash.bin");
                        break;
                }
            }
        }

        static void send_answer(SerialPort port, byte[] address, byte[] payload)
        {
            byte[] message = [.. address, 0x00, .. payload];

            message[4] = (byte)(256 - message.Sum(b => b) % 256);
            port.Write("\x02" + Convert.ToHexString(message) + "\x03");
        }
    }
}
