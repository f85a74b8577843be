// Reads one meter through the stand-in: clock, version, firmware and energy per tariff.
using System;
using System.Threading;
using GALMEZA;
using GALMEZA.Counter;
using static GALMEZA.NetKernel;

static class Program
{
    static void Main(string[] args)
    {
        // The port defaults to 5000, which is also MeterStub's default, so both can start without
        // arguments; a non-numeric argument makes int.Parse throw.
        int port = args.Length > 0 ? int.Parse(args[0]) : 5000;
        Manager manager = new Manager("ReadMeter");
        manager.ServiceStart();

        IChannel tcp = manager.T.GetChannel(ChannelType.tcp);
        // Properties holds the channel class name, host and port, separated by semicolons.
        tcp.Properties = "GALMEZA.NetKernel+TCPChannel;127.0.0.1;" + port;
        // SelectChannel is the index of this channel in manager.T.Channels, and Channel is then
        // set to the same object.
        manager.SelectChannel = manager.T.Channels.IndexOf(tcp);
        manager.Channel = tcp;

        ControlDevice control = manager.Control;
        // The first argument is the password followed by the three-digit address, so this meter is
        // address 001 with password 12345.
        control.AddDevice("12345001", "111111", "111111", "22222", "T", "A");
        control.SetDeviceField();
        control.SetReadingField(FieldsName.дата_время, 0);
        control.SetReadingField(FieldsName.версия, 0);
        control.SetReadingField(FieldsName.версия_микропрограммы, 0);
        control.SetReadingField(FieldsName.энергия, 0);

        manager.StartTransmit();
        // Polls every 50 ms while the transceiver is in Work; unlike MeterFixture.Run, there is no
        // limit on how many times it polls.
        while (manager.EvoTransceiver.States == TransceiverStates.Work)
            Thread.Sleep(50);

        Device meter = control.Devices[0];
        Console.WriteLine("Счетчик " + meter.Address);
        Console.WriteLine("Время:    " + meter.Time.GetValueFromRead(0));
        Console.WriteLine("Версия:   тип " + meter.version.GetValueFromRead(3) + ", версия " + meter.version.GetValueFromRead(4));
        Console.WriteLine("Прошивка: " + meter.softVersion.GetValueFromRead(0));
        foreach (EM em in meter.energy.ListEnergy)
            Console.WriteLine("Тариф " + em.Tarif + ": A+ " + em.ActiveS + ", R+ " + em.ReactiveS);

        manager.ServiceStop();
    }
}
