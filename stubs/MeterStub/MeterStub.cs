// Stand-in for electricity meters on a line (a device, not rebuilt): it answers the request
// frames of the meter protocol from a reply table, so that the libraries' own code runs end to end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MeterStub
{
    public enum Framing { Line, RS485, Radio }

    public class Meter
    {
        static readonly Encoding Cp866 = Encoding.GetEncoding(866);

        /// <summary>Reply table: lines "prefix TAB body", read anew for every request.</summary>
        public string TablePath;
        /// <summary>3-digit addresses that answer; empty: every address.</summary>
        public List<string> Addresses = new List<string>();
        public Framing Framing;
        public int ReplyDelay = 20;
        public Action<string> Print = Console.WriteLine;

        TcpListener listener;
        volatile bool stopped;

        /// <summary>Listens on 127.0.0.1:port (0: any free port); returns the port.</summary>
        public int Listen(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (!stopped)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch { return; }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Dials a server (a communicator dialling into StdServer) and serves that line.</summary>
        public void Dial(string host, int port)
        {
            TcpClient client = new TcpClient(host, port);
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            stopped = true;
            if (listener != null) listener.Stop();
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                List<byte> bank = new List<byte>();
                byte[] buf = new byte[1024];
                int n;
                try
                {
                    while (!stopped && (n = stream.Read(buf, 0, buf.Length)) > 0)
                    {
                        bank.AddRange(buf.Take(n));
                        string frame;
                        while ((frame = NextFrame(bank)) != null)
                        {
                            byte[] reply = Answer(frame);
                            if (reply == null) continue;
                            Thread.Sleep(ReplyDelay);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        /// <summary>Cuts the next request frame ('#' or '@' up to CR) from the bank, unwrapping a
        /// communicator framing; null while no whole frame is there.</summary>
        string NextFrame(List<byte> bank)
        {
            List<byte> frame = new List<byte>();
            int i = 0;
            if (Framing == Framing.Line)
            {
                while (i < bank.Count && bank[i] != '#' && bank[i] != '@') i++;
                for (; i < bank.Count; i++)
                {
                    frame.Add(bank[i]);
                    if (bank[i] == 13) { bank.RemoveRange(0, i + 1); return Cp866.GetString(frame.ToArray()); }
                }
                return null;
            }
            while (i + 1 < bank.Count && !(bank[i] == 0x7E && bank[i + 1] == 0x01)) i++;
            for (i += 4; i < bank.Count; i++)
            {
                byte b = bank[i];
                if (b == 0x7D)
                {
                    if (++i >= bank.Count) return null;
                    b = (byte)(bank[i] == 0x5E ? 0x7E : 0x7D);
                }
                frame.Add(b);
                if (b == 13) { bank.RemoveRange(0, i + 1); return Cp866.GetString(frame.ToArray()); }
            }
            return null;
        }

        /// <summary>The reply to one request frame, framed for the line; null: no answer.</summary>
        public byte[] Answer(string frame)
        {
            string text = frame.TrimEnd('\r');
            string body = null;
            string address = text.Length > 3 ? text.Substring(1, 3) : "";
            if (text.StartsWith("#") && text.Length >= 11 && (Addresses.Count == 0 || Addresses.Contains(address)))
            {
                string request = text.Substring(9, text.Length - 11);
                foreach (string line in File.ReadAllLines(TablePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab >= 0 && request.StartsWith(line.Substring(0, tab)))
                    {
                        body = line.Substring(tab + 1);
                        break;
                    }
                }
            }
            string reply = body == null ? null : "~" + address + body;
            if (reply != null)
                reply += Checksum(reply) + "\r";
            Print(frame.TrimEnd('\r') + " -> " + (reply == null ? "(no answer)" : reply.TrimEnd('\r')));
            return reply == null ? null : Wrap(Cp866.GetBytes(reply));
        }

        public static string Checksum(string text)
        {
            int sum = Cp866.GetBytes(text).Sum(b => (int)b);
            return (sum % 256).ToString("X2");
        }

        byte[] Wrap(byte[] reply)
        {
            if (Framing == Framing.Line) return reply;
            List<byte> list = new List<byte> { 0x7E, 0x01, 0x00, 0x00 };
            if (Framing == Framing.Radio) list = new List<byte> { 0x7E, 0x01, 0x01, 0x01 };
            foreach (byte b in reply)
            {
                if (b == 0x7E) list.AddRange(new byte[] { 0x7D, 0x5E });
                else if (b == 0x7D) list.AddRange(new byte[] { 0x7D, 0x5D });
                else list.Add(b);
            }
            if (Framing == Framing.Radio) list.Add(0x7E);
            return list.ToArray();
        }
    }

    public static class Program
    {
        const string Usage = "MeterStub.exe --table FILE [--port N | --dial HOST:PORT] [--framing line|rs485|radio] [ADDRESS ...]";

        public static int Main(string[] args)
        {
            Meter meter = new Meter();
            int port = 5000;
            string dial = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--table": meter.TablePath = args[++i]; break;
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--dial": dial = args[++i]; break;
                    case "--framing": meter.Framing = (Framing)Enum.Parse(typeof(Framing), args[++i], true); break;
                    default: meter.Addresses.Add(args[i]); break;
                }
            }
            if (meter.TablePath == null)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            if (dial != null)
            {
                string[] hp = dial.Split(':');
                meter.Dial(hp[0], int.Parse(hp[1]));
                Console.WriteLine("Meter stand-in dialled " + dial);
            }
            else
                Console.WriteLine("Meter stand-in listening on 127.0.0.1:" + meter.Listen(port));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
