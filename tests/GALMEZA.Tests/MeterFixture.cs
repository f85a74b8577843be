using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GALMEZA.Counter;
using MeterStub;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    /// <summary>
    /// One Manager for the process (its queues and logger are static), with its TCP channel on
    /// the meter stand-in; the tests write the stand-in's reply table.
    /// </summary>
    public sealed class MeterFixture : IDisposable
    {
        public readonly Manager Manager = new Manager("tests");
        public readonly Meter Stub = new Meter();
        public readonly List<string> Requests = new List<string>();
        public readonly int Port;
        public ControlDevice Control { get { return Manager.Control; } }

        public MeterFixture()
        {
            Stub.TablePath = Path.GetFullPath("replies-test.txt");
            Stub.Print = s => { lock (Requests) Requests.Add(s); };
            Table();
            Port = Stub.Listen(0);
            Manager.ServiceStart();
            IChannel tcp = Manager.T.GetChannel(ChannelType.tcp);
            tcp.Properties = "GALMEZA.NetKernel+TCPChannel;127.0.0.1;" + Port;
            Manager.SelectChannel = 1;
            Manager.Channel = tcp;
        }

        /// <summary>Writes the stand-in's reply table: "prefix TAB body" lines.</summary>
        public void Table(params string[] lines)
        {
            File.WriteAllLines(Stub.TablePath, lines);
        }

        /// <summary>One meter (or more) in the list, its fields registered.</summary>
        public Device Meters(string type, string version, params string[] passwordAndAddress)
        {
            Control.ClearDevice();
            foreach (string pa in passwordAndAddress)
                Control.AddDevice(pa, "111111", "111111", "22222", type, version);
            Control.SetDeviceField();
            return Control.Devices[0];
        }

        /// <summary>Takes the next queued packet and answers it as the transceiver does (reply
        /// without checksum), then hands it to ControlDevice.</summary>
        public Packet Answer(string reply)
        {
            Packet p;
            Assert.True(SendQueuePacks.Fetch(out p, 100.0));
            reply += p.GenerateCS(reply) + "\r";
            p.SetReceiveBytes(Packet.encoding.GetBytes(reply), 0, reply.Length);
            p.Cheak();
            Assert.True(Control.FindAndComputing(p));
            return p;
        }

        /// <summary>Sends what is queued and waits until the transceiver has stopped.</summary>
        public List<string> Run()
        {
            lock (Requests) Requests.Clear();
            Assert.True(Manager.StartTransmit());
            Thread.Sleep(20);
            for (int i = 0; i < 600 && Manager.EvoTransceiver.States == TransceiverStates.Work; i++)
                Thread.Sleep(50);
            // EvoTransceiver.Stop empties the send queue just after it reports Stop
            Thread.Sleep(50);
            lock (Requests) return Requests.ToList();
        }

        public void Dispose()
        {
            Manager.ServiceStop();
            Stub.Stop();
        }
    }

    [CollectionDefinition("meter")]
    public class MeterCollection : ICollectionFixture<MeterFixture> { }
}
