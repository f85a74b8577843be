#region
using static GALMEZA.NetKernel;
using System;
using System.Collections.Generic;
#endregion
namespace GALMEZA
{
  /// <summary> Класс для установки параметров каналов </summary>
  public class ChannelSetting
  {
    /// <summary> Тип канала </summary> 
    public ChannelType ChannelType;
    /// <summary> Максимальное кол-во повторов
    /// запроса в случае ошибки </summary>
    public Int32 MaxCountRetry;
    /// <summary> Включить или отключить режим повтора </summary>
    public bool EnableRetry;
    /// <summary> Включить или отключить ожидания ответа  </summary>
    public bool EnableForse;
    /// <summary> Таймаут ожидания ответа </summary>
    public Double TimeOut;
    /// <summary>Таймаут поиска после битого заглавия</summary>
    public Double TimeOutFind;
    /// <summary>Время ожидания</summary>
    public Double TimeWait;
    /// <summary>Время обработки нового пакета</summary>
    public Double WaitNewPackTimeOut;
  }
  /// <summary> Класс транспортного уровня </summary>
  public class Transport
  {
    /// <summary>Обработчик изменения состояния каналов</summary>
    public event DelegateChannelStateChange OnChannelStateChange;
    /// <summary>Возвращает настройки для последовательного порта</summary>
    public ChannelSetting Setting_sp
    {
      get { return setting_serial; }
      set { setting_serial = value; list[0] = value; channels[0].Setting = value; }
    }
    /// <summary>TCP settings</summary>
    public ChannelSetting Setting_tcp
    {
      get { return setting_tcp; }
      set { setting_tcp = value; list[1] = value; channels[1].Setting = value; }
    }
    /// <summary>Возвращает настройки для последовательного порта канала serial_comun</summary>
    public ChannelSetting Setting_com_sp
    {
      get { return setting_serial_comun; }
      set { setting_serial_comun = value; list[2] = value; channels[2].Setting = value; }
    }
    /// <summary>TCP settings</summary>
    public ChannelSetting Setting_com_tcp
    {
      get { return setting_tcp_comun; }
      set { setting_tcp_comun = value; list[3] = value; channels[3].Setting = value; }
    }
    /// <summary> Возращает список всех настроек </summary>
    public System.Collections.Generic.List<ChannelSetting>
      SettingsList { get { return list; } }
    /// <summary> Возращает список каналов </summary>
    public System.Collections.Generic.List<IChannel>
      Channels { get { return channels; } }
    //Список настроек каналов
    private ChannelSetting setting_serial = new ChannelSetting();
    private ChannelSetting setting_tcp = new ChannelSetting();
    private ChannelSetting setting_serial_comun = new ChannelSetting();
    private ChannelSetting setting_tcp_comun = new ChannelSetting();
    private List<ChannelSetting> list = new List<ChannelSetting>();
    //Список каналов
    private List<IChannel> channels = new List<IChannel>();
    /// <summary> Конструктор класса </summary>
    public Transport()
    {
      // Defaults are written before the objects go into the list; the list and the channels see
      // later edits through the Setting_* properties, and a Setting_* setter puts its new object
      // into both.
      SetDefaults();
      // List order is serial, tcp, serial_comun, tcp_comun, the same as the channels list, so one
      // index points to the matching pair.
      list.Add(setting_serial);
      list.Add(setting_tcp);
      list.Add(setting_serial_comun);
      list.Add(setting_tcp_comun);
      //Инциализация каналов
      InitChannels();
    }
    /// <summary> Установка параметров по умолчанию </summary>
    public void SetDefaults()
    {
      // SetDefaults only rewrites fields of the current settings objects, the list's and the channels'.
      setting_serial.ChannelType = ChannelType.serial;
      setting_serial.EnableForse = true;
      setting_serial.EnableRetry = true;
      setting_serial.MaxCountRetry = 3;
      setting_serial.TimeOut = 200;
      setting_serial.TimeWait = 0;
      setting_serial.WaitNewPackTimeOut = 200;
      setting_serial.TimeOutFind = 100;
      setting_tcp.ChannelType = ChannelType.tcp;
      setting_tcp.EnableForse = true;
      setting_tcp.EnableRetry = true;
      setting_tcp.MaxCountRetry = 3;
      setting_tcp.TimeOut = 500;
      setting_tcp.TimeWait = 0;
      setting_tcp.WaitNewPackTimeOut = 500;
      setting_tcp.TimeOutFind = 250;
      setting_serial_comun.ChannelType = ChannelType.serial_comun;
      setting_serial_comun.EnableForse = true;
      setting_serial_comun.EnableRetry = true;
      setting_serial_comun.MaxCountRetry = 3;
      // Modem-linked channels wait 2000 against 200 for serial and 500 for TCP. With 3 retries,
      // one request can take about 4 × 2000 = 8000 before it gives up.
      setting_serial_comun.TimeOut = 2000;
      setting_serial_comun.TimeWait = 0;
      setting_serial_comun.WaitNewPackTimeOut = 2000;
      setting_serial_comun.TimeOutFind = 2000;
      setting_tcp_comun.ChannelType = ChannelType.tcp_comun;
      setting_tcp_comun.EnableForse = true;
      setting_tcp_comun.EnableRetry = true;
      setting_tcp_comun.MaxCountRetry = 3;
      setting_tcp_comun.TimeOut = 2000;
      setting_tcp_comun.TimeWait = 0;
      setting_tcp_comun.WaitNewPackTimeOut = 2000;
      setting_tcp_comun.TimeOutFind = 2000;
    }
    /// <summary>
    /// Возрашает канал для передачи данных
    /// </summary>
    /// <param name="type">Тип канала</param>
    /// <returns>Канал заданного типа или null</returns>
    public IChannel GetChannel(ChannelType type)
    {
      IChannel result = null;
      Int32 i = 0;
      Int32 count = channels.Count;
      while ((i < count) && (channels[i].ChannelType != type)) i++;
      if (i < count) {
        result = channels[i];
      }
      return result;
    }

    //Инциализация каналов информации
    private void InitChannels()
    {
      var serial = new NetKernel.SerialPortChannel();
      serial.ChannelType = ChannelType.serial;
      serial.Setting = setting_serial;
      var tcp = new NetKernel.TCPChannel();
      tcp.ChannelType = ChannelType.tcp;
      tcp.Setting = setting_tcp;
      var serial_comun = new NetKernel.SerialPortChannel();
      serial_comun.ChannelType = ChannelType.serial_comun;
      serial_comun.Setting = setting_serial_comun;
      var tcp_comun = new NetKernel.TCPChannel();
      tcp_comun.ChannelType = ChannelType.tcp_comun;
      tcp_comun.Setting = setting_tcp_comun;
      // This runs inside the constructor, before anyone outside subscribes, so the channels are
      // attached to ChannelStateChange, which hands each change to the subscribers of the moment.
      serial.OnChannelStateChange += ChannelStateChange;
      tcp.OnChannelStateChange += ChannelStateChange;
      serial_comun.OnChannelStateChange += ChannelStateChange;
      tcp_comun.OnChannelStateChange += ChannelStateChange;
      // Positions 0 to 3 here are the indexes that SetChannel replaces.
      channels.Add(serial);
      channels.Add(tcp);
      channels.Add(serial_comun);
      channels.Add(tcp_comun);
    }
    /// <summary> Устанавливает канал под заданным индексом </summary>
    /// <param name="index"> Индекс </param>
    /// <param name="channel"> Канал </param>
    public void SetChannel(Int32 index, IChannel channel)
    {
      try {
        // An index outside 0..Count-1 is ignored without notice. The list never grows, so only the
        // four existing positions can be swapped.
        if ((0 <= index) && (index < channels.Count)) {
          if (channels[index] != null) {
            // The old channel is closed only if it reports itself connected, and this happens
            // before it is replaced, so its port is not left open behind the new channel.
            if (channels[index].IsConnect) {
              channels[index].Close();
            }
          }
          channels[index] = channel;
          // A null channel makes this line throw after the slot has already been set to null. The
          // exception is logged and the slot stays null.
          channels[index].OnChannelStateChange += ChannelStateChange;
        }
      }
      catch (Exception ex) {
        // Failures are written to the log and not rethrown, so the caller cannot tell whether the
        // swap happened.
        Log.Message(LogLevel.Error, this + ". SetChannel: " + ex.Message);
      }
    }
    //Передает изменение состояния канала подписчикам транспорта
    private void ChannelStateChange(IChannel channel, ChannelStateArg arg)
    {
      if (OnChannelStateChange != null) {
        OnChannelStateChange(channel, arg);
      }
    }
    /// <summary> Закрытие всех каналов </summary>
    public void Close()
    {
      // Null slots are skipped, since a failed SetChannel can leave one behind.
      for (Int32 i = 0; i < channels.Count; i++) {
        if (channels[i] != null) {
          channels[i].Close();
        }
      }
    }
  }
}
