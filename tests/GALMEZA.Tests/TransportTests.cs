/*
 * Sends requests through the fixture's transceiver and channel to the MeterStub counterpart, and
 * checks the request -> reply lines that Run returns. The cases are a plain read, reads the stub
 * leaves unanswered, and framing for communicator connections. They also cover Transport settings
 * and state events, and a StdServer accepting a communicator that dials in. The stub's Addresses
 * list decides which meter addresses get answers: with only 001 in it, a meter at 009 hears
 * nothing. Each test puts back the stub, transceiver and channel state in finally, because the
 * collection fixture is shared.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GALMEZA.Counter;
using MeterStub;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // очередь посылок через трансивер и TCP-канал к заглушке счетчика
    [Collection("meter")]
    public class TransportTests
    {
        readonly MeterFixture f;
        public TransportTests(MeterFixture f) { this.f = f; }

        [Fact]
        public void ReadIsAnsweredOverTcp()
        {
            f.Table("R\tRTA");
            Device meter = f.Meters("T", "A", "12345001");
            f.Control.SetReadingField(FieldsName.версия, 0);
            // One exchange is logged, and the fourth part of the version reply holds the meter
            // type T.
            Assert.Equal(new[] { "#00112345R05 -> ~001RTAF6" }, f.Run());
            Assert.Equal("T", meter.version.GetValueFromRead(3));
        }

        [Fact]
        public void UnansweredReadIsRepeatedThenHandedOn()
        {
            f.Table("24\t2401234567");
            Device meter = f.Meters("T", "A", "12345009");
            f.Control.SetReadingField(FieldsName.версия_микропрограммы, 0);
            f.Stub.Addresses.Add("001");
            try
            {
                // The unanswered read goes out four times in all before it is handed on as Нет
                // ответа.
                Assert.Equal(4, f.Run().Count(r => r.StartsWith("#0091234524")));
            }
            finally { f.Stub.Addresses.Clear(); }
            Assert.Equal(StatesResult.Нет_ответа, meter.softVersion.Result);
            Assert.Equal("Нет ответа", meter.softVersion.GetValueFromRead(0));
        }

        [Fact]
        public void WrongReplyAfterTimeoutsIsHandedOn()
        {
            f.Table("24\t24012345");
            Device meter = f.Meters("T", "A", "12345009");
            f.Control.SetReadingField(FieldsName.версия_микропрограммы, 0);
            // счетчик молчит на три запроса, а на четвертый отвечает ответом неверной длины
            f.Stub.Addresses.Add("001");
            // Print is wrapped to count requests to address 009. On the third one, 009 joins the
            // answered list, so only the fourth request gets a reply.
            int asked = 0;
            System.Action<string> print = f.Stub.Print;
            // The table reply 24012345 is shorter than the 2401234567 used elsewhere, and that is
            // what yields Ошибка_Длины.
            f.Stub.Print = s => { print(s); if (s.StartsWith("#009") && ++asked == 3) f.Stub.Addresses.Add("009"); };
            try
            {
                Assert.Equal(4, f.Run().Count(r => r.StartsWith("#0091234524")));
            }
            finally { f.Stub.Print = print; f.Stub.Addresses.Clear(); }
            Assert.Equal(StatesResult.Ошибка_Длины, meter.softVersion.Result);
        }

        [Fact]
        public void TransportSettingsAndStatesReachItsChannels()
        {
            // A standalone Transport is used here, separate from the fixture's transport.
            Transport t = new Transport();
            string seen = null;
            t.OnChannelStateChange += (c, a) => seen = a.message;
            ChannelSetting setting = new ChannelSetting();
            t.Setting_tcp = setting;
            Assert.Same(setting, t.GetChannel(ChannelType.tcp).Setting);
            // The TCP settings sit at index 1 of SettingsList, so the property and the list share
            // one object.
            Assert.Same(setting, t.SettingsList[1]);
            t.GetChannel(ChannelType.tcp).Close();
            // Closing the TCP channel raises the state event with the message Закрыт.
            Assert.Equal("Закрыт", seen);
        }

        [Theory]
        [InlineData(Framing.RS485, ConnectType.communicator_RS485)]
        [InlineData(Framing.Radio, ConnectType.communicator_radio)]
        public void CommunicatorFramingCarriesRead(Framing framing, ConnectType type)
        {
            f.Table("24\t2401234567");
            Device meter = f.Meters("T", "A", "12345001");
            f.Control.SetReadingField(FieldsName.версия_микропрограммы, 0);
            // The stub's framing and the transceiver's connect type are set as a pair; either
            // alone would not match the other end. The reply 2401234567 is shown as 01.234.567.
            f.Stub.Framing = framing;
            f.Manager.EvoTransceiver.ConnectType = type;
            try
            {
                Assert.Single(f.Run());
            }
            finally
            {
                f.Stub.Framing = Framing.Line;
                f.Manager.EvoTransceiver.ConnectType = ConnectType.line_SerialTCP;
            }
            Assert.Equal("01.234.567", meter.softVersion.GetValueFromRead(0));
        }
    
        [Fact]
        public void ServerAcceptsCommunicatorThatCarriesRead()
        {
            // A probe listener on port 0 takes a free port from the system and releases it for the
            // server.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            StdServer server = f.Manager.Server;
            string added = null;
            // onClientAdd passes an object, which here is cast to the text of the client's
            // endpoint.
            server.onClientAdd = s => added = (string)s;
            server.Start("127.0.0.1", port);
            f.Table("24\t2401234567");
            Device meter = f.Meters("T", "A", "12345001");
            IChannel tcp = f.Manager.Channel;
            f.Stub.Framing = Framing.RS485;
            try
            {
                // The stub dials the server and acts as a communicator using RS485 framing.
                f.Stub.Dial("127.0.0.1", port);
                // The test polls up to 100 times at 20 ms, about two seconds in all, for the
                // server to accept.
                for (int i = 0; i < 100 && server.Channels.Count == 0; i++) Thread.Sleep(20);
                TCPChannel accepted = server.Channels.Single();
                Assert.Equal(accepted.RemoteEndPoint.ToString(), added);
                // The accepted channel gets the communicator TCP settings and temporarily replaces
                // the manager's channel; finally restores the old one.
                accepted.Setting = f.Manager.T.Setting_com_tcp;
                f.Manager.Channel = accepted;
                f.Manager.EvoTransceiver.ConnectType = ConnectType.communicator_RS485;
                f.Control.SetReadingField(FieldsName.версия_микропрограммы, 0);
                Assert.Single(f.Run());
            }
            finally
            {
                f.Stub.Framing = Framing.Line;
                f.Manager.Channel = tcp;
                server.Dispose();
            }
            Assert.Equal("01.234.567", meter.softVersion.GetValueFromRead(0));
        }
    }
}
