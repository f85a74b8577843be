/*
 * Keeps the application's settings and the lifecycle of the link used to talk to devices. The
 * constructor fixes the config and device-list paths in the working directory. ServiceStart starts
 * the log, creates the modem and server, reads the XML config through Load or falls back to
 * default channel properties, picks the active channel, hands it to the transceiver and writes
 * everything back with Save. StartTransmit opens that channel if needed and starts the
 * transceiver, and ServiceStop disposes, saves and closes in a fixed order that ends with the log.
 */
using System;
using static GALMEZA.NetKernel;
using System.IO;
using System.Xml;
using System.Timers;

namespace GALMEZA.Counter
{
    public class Manager
    {
        /// <summary>
        /// Joined to the working directory in the constructor to form pathConfig, the one path that
        /// both Load and Save use.
        /// </summary>
        const string FileName = "ARTSchetchik.cfg";
        /// <summary> Назвние файла с тестовым данными,который создается во время тестирования/// </summary>
        String dataFileName = null;
        /// <summary> Название файла с данными в которых хранится перечень устройств/// </summary>
        String devicesFileName = "TempDevices.csv";

        /// <summary> выбранный элемент тестирования/// </summary>
        DataSource selectItemsForTest;

        /// <summary> Режим записи в счетчик, один произвольный параметр/// </summary>
        bool isSelectOneDeviceForWrite = true;
        /// <summary> Производить токово только выделенные/// </summary>
        bool selectAllDevice = false;
        /// <summary> Начальное время тестирования/// </summary>
        DateTime timeStart;
        /// <summary> конечное время тестирования</summary>
        DateTime timeEnd;
        private ModSpeed modSpeed;
        bool isRunTest = false;

        /// <summary>
        /// Returns the Transport instance created at field initialisation; its Channels and
        /// SettingsList are what the config load and save walk through.
        /// </summary>
        public Transport T
        {
            get { return transport; }
        }
        public ModSpeed ModSpeed
        {
            get { return modSpeed; }
            set { modSpeed = value; }
        }
        public bool IsRunTest
        {
            get { return isRunTest; }
            set { isRunTest = value; }
        }
        /// <summary>
        /// A new Modem is created on each ServiceStart call.
        /// </summary>
        public Modem Modem { set;get;}

        /// <summary>
        /// communicatorIP and communicatorPort are read from and written to the main section of the
        /// config file.
        /// </summary>
        String communicatorIP;
        int communicatorPort;
        /// <summary>
        /// Null until ServiceStart creates it, which happens before Load because GetMainConfig
        /// writes its listener address and port and SetMainProperty reads them back.
        /// </summary>
        NetKernel.StdServer server;
        
        public String CommunicatorIP { get { return communicatorIP; } set { communicatorIP = value; } }
        public int CommunicatorPort { get { return communicatorPort; } set { communicatorPort = value; } }
        public NetKernel.StdServer Server { get{return server;} set{server = value;} }

        public DataSource SelectItemsForTest
        {
            get { return selectItemsForTest; }
            set { selectItemsForTest = value; }
        }
        public String DataFileName
        {
            get { return dataFileName; }
            set { dataFileName = value; }
        }
        public String DevicesFileName
        {
            get { return devicesFileName; }
            set { devicesFileName = value; }
        }
        public bool SelectAllDevice
        {
            get { return selectAllDevice; }
            set { selectAllDevice = value; }
        }
        public DateTime TimeStart
        {
            get { return timeStart; }
            set { timeStart = value; }
        }
        public DateTime TimeEnd
        {
            get { return timeEnd; }
            set { timeEnd = value; }
        }

        public bool IsSelectOneDeviceForWrite
        {
            get { return isSelectOneDeviceForWrite; }
            set { isSelectOneDeviceForWrite = value; }
        }
        /// <summary>
        /// Active channel, taken from transport.Channels by selectChannel in ServiceStart.
        /// </summary>
        NetKernel.IChannel channel;

        /// <summary>
        /// Index into transport.Channels, loaded from config and clamped in ServiceStart; setting
        /// it later does not switch Channel.
        /// </summary>
        public int SelectChannel
        {
            get { return selectChannel; }
            set { selectChannel = value; }
        }
        public NetKernel.IChannel Channel
        {
            get { return channel; }
            // Assigning through the property also rebinds the transceiver via SetChannel, while
            // writing the field directly does not.
            set 
            { 
                channel = value;
                SetChannel();
            }
        }
        ControlDevice control;
        /// <summary>
        /// pathConfig and pathDevice are fixed in the constructor, so a devicesFileName read later
        /// from the config does not change where Save writes the device list.
        /// </summary>
        String pathConfig;
        String pathDevice;
        public ControlDevice Control
        {
            get { return control; }
            set { control = value; }
        }

        NetKernel.EvoTransceiver evoTransceiver = new EvoTransceiver();
        public EvoTransceiver EvoTransceiver
        {
            get { return evoTransceiver; }
            set { evoTransceiver = value; }
        }

        /// <summary>
        /// Stays at -1 until ServiceStart sets it to 0 and then possibly to the loaded value.
        /// </summary>
        int selectChannel = -1;
        Transport transport = new Transport();

        /// <summary>
        /// Replaced by the constructor argument and passed to Log in ServiceStart.
        /// </summary>
        String programVersion = "Debug";

        /// <summary>
        /// Default 2000; it is only stored and exposed here.
        /// </summary>
        int testDeviceTimeOut = 2000;
        public int TestDeviceTimeOut
        {
            get { return testDeviceTimeOut; }
            set { testDeviceTimeOut = value; }
        }

        public Manager(String ProgramVersion)
        {
            this.programVersion = ProgramVersion;
            control = new ControlDevice();
            // Environment.CurrentDirectory is the process working directory, which need not be the
            // executable's folder; the backslash builds a Windows-style path.
            String runPath = Environment.CurrentDirectory + "\\";
            pathConfig = runPath + Manager.FileName;
            pathDevice = runPath + devicesFileName;
        }

        public void ServiceStart()
        {
            // The log is set up first so that the Log.Message calls in Load and in the catch below
            // have a started log.
            Log.ProgramVersion =  this.programVersion;
            Log.StartSave();

            Modem = new Modem();
            control.SetStdData(NameData.NiNo2T);
            // Must exist before Load: GetMainConfig sets ListenerIP and ListenerPort on it.
            // Without it, the resulting NullReferenceException makes Load return false.
            this.server = new StdServer("Сервер коммуникатор");

            try
            {
                // Default index; GetMainConfig may overwrite it from the file.
                selectChannel = 0;
                // False when the file is missing or any reading step throws; values that
                // GetMainConfig already set before a throw stay in place.
                if (!Load())
                {
                    transport.SetDefaults();
                    selectChannel = 0;
                    for (int i = 0; i < transport.Channels.Count; i++)
                    {
                        if ((transport.Channels[i].ChannelType == ChannelType.serial) || (transport.Channels[i].ChannelType == ChannelType.serial_comun))
                            transport.Channels[i].Properties = "GALMEZA.NetKernel+SerialPortChannel;COM1;9600";
                        if ((transport.Channels[i].ChannelType == ChannelType.tcp) || (transport.Channels[i].ChannelType == ChannelType.tcp_comun))
                            transport.Channels[i].Properties = "GALMEZA.NetKernel+TCPChannel;127.0.0.1;5000";
                    }
                }
                // Clamps a bad loaded index: with three channels, a stored 5 or -1 becomes 0. With
                // no channels, index 0 is still used.
                if ((0 > selectChannel) || (selectChannel >= transport.Channels.Count))
                    selectChannel = 0;

                channel = transport.Channels[selectChannel];
                // The field was assigned directly above, so SetChannel is called here to bind the
                // transceiver.
                SetChannel();
            }
            catch (Exception e)
            {
                Log.Message(LogLevel.Error, "Manager::ServiceStart() error " + e.Message);
            }
            

            // Runs after both success and failure, so a first run with no config file writes one
            // holding the defaults.
            Save();
            



        }
        
        private void SetChannel()
        {
            evoTransceiver.SetChannel(channel);
        }

        /// <summary>
        /// Steps run in order and the first exception skips the rest; the log is closed last so
        /// every earlier step can still write to it.
        /// </summary>
        public void ServiceStop()
        {
            try
            {
                if (server != null) 
                { 
                    server.Dispose();
                }
                // Runs after the server is disposed; SetMainProperty still reads the server's
                // listener address and port.
                Save();
                if (channel != null)
                { 
                    channel.Close();
                    // Clearing the field instead of the Channel property does not call SetChannel,
                    // so the transceiver is not handed null before Stop.
                    channel = null;
                }

                evoTransceiver.Stop();
                transport.Close();
                SendQueuePacks.Dispose();
                ReceiveQueuePacks.Dispose();
                control.IsProgramRunning = false;
                System.Threading.Thread.Sleep(50);
                Log.Close();
            }
            catch (Exception e)
            {
                Log.Message(LogLevel.Error, "Manager::ServiceStop() error " + e.Message);
            }
        }

        /// <summary>
        /// Returns true only when the transceiver was started. A connected channel starts it at
        /// once. Otherwise Open is tried, and on success a 50 ms pause comes before Start. With no
        /// channel or a failed Open, the NetKernel send queue is cleared, so queued packets are
        /// dropped rather than left waiting.
        /// </summary>
        public bool StartTransmit()
        {
            bool isStarted = false;
            try
            {
                if (Channel != null)
                {
                    if (Channel.IsConnect)
                    {
                        EvoTransceiver.Start();
                        isStarted = true;
                    }
                    else
                    {
                        if (Channel.Open())
                        {
                            System.Threading.Thread.Sleep(50);
                            EvoTransceiver.Start();
                            isStarted = true;
                        }
                        else
                        {
                            isStarted = false;
                            NetKernel.SendQueuePacks.Clear();
                        }
                    }
                }
                else
                {
                    isStarted = false;
                    NetKernel.SendQueuePacks.Clear();
                }

                return isStarted;
            }
            catch (Exception e)
            {
                // isStarted becomes true only after Start returns, so any exception caught here
                // yields false.
                Log.Message(LogLevel.Error, "Manager::StartTransmit() error "+ e.Message);
                return isStarted;
            }
        }
        
        /// <summary>
        /// Reads the main section, then the transportSetting entries, then the Channel entries into
        /// this manager and transport. Any exception is logged and makes it return false, leaving
        /// earlier assignments in place.
        /// </summary>
        public bool Load()
        {
            bool IsLoad = false;
            // The full path fixed at construction is both checked and loaded.
            if (File.Exists(pathConfig))
            { 
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, external DTDs or entities referenced by the file are
                    // not fetched.
                    doc.XmlResolver = null;
                    doc.Load(pathConfig);
                    GetMainConfig(doc);
                    LoadTransportProperty(doc);
                    loadChannel(doc);
                    doc = null;
                    IsLoad = true;
                }
                catch (Exception e)
                {
                    IsLoad = false;
                    Log.Message(LogLevel.Error, "Ошибка загрузки параметров приложения: " + e.Message);
                }
            }
            return IsLoad;

        }

        /// <summary>
        /// Finds the child element Name under root by XPath and returns its named attribute, or
        /// null when the element is absent. An element that lacks the attribute throws a
        /// NullReferenceException.
        /// </summary>
        public static String GetValue(XmlNode root, String Name, String atribute)
        {
            String val = null;
            XmlNode node = root.SelectSingleNode(Name);
            if (node != null)
            {
                val = node.Attributes[atribute].Value;
            }
            return val;
        }

        /// <summary>
        /// Same lookup for the value attribute, which is the layout AddNode writes: for
        /// &lt;selectChannel value="2"/&gt; it returns "2".
        /// </summary>
        public static String GetValue(XmlNode root, String Name)
        {
            String val = null;
            XmlNode node = root.SelectSingleNode(Name);
            if (node != null)
            {
                val = node.Attributes["value"].Value;
            }
            return val;
        }


        /// <summary>
        /// Writes the XML config and then the ControlDevice device list. SaveConfig logs its own
        /// failures, so the device list is still written after one.
        /// </summary>
        public void Save()
        {
            Log.Message(LogLevel.Info, "Сохранение параметров приложения");
            SaveConfig(pathConfig);
            control.SaveDevicesToFile(pathDevice);
        }

        /// <summary>
        /// Parses key=value text lines and returns the value from the first line whose key, with
        /// spaces removed, equals key; returns null if there is none. Lines with no '=' or with
        /// more than one are skipped.
        /// </summary>
        private String GetValue(String[] lines, String key)
        {
            if ((lines == null) || (lines.Length == 0))
                return null;
            

            String val = null;
            for(int i = 0; (i < lines.Length)&&(val == null); i++)
            {
                String[] tokens;

                // A trailing carriage return from CRLF text becomes a space, which is then dropped
                // by the space removal or left outside the quotes.
                String l = lines[i].Replace('\r', ' ');

                tokens = l.Split('=');

                if (tokens.Length == 2)
                {
                    // Keys and unquoted values lose every space, so "port = 50 00" yields 5000.
                    String par = (tokens[0]).Replace(" ","");
                    
                    if (key == par)
                    {
                        // Either quote character selects this branch, but only double quotes
                        // delimit the text.
                        if ((tokens[1].Contains("\"")) || (tokens[1].Contains("'")))
                        {
                            //-----------  текст в кавычках
                            String text = "";
                            int num = 0;
                            Boolean isStart = false;
                            int startIndex = 0;

                            // The opening quote is skipped because startIndex equals num.
                            // Characters are then collected up to the next double quote, and later
                            // quoted pieces are appended: "A B" gives A B, and "a" "b" gives ab.
                            while(num < tokens[1].Length)
                            {
                                if ((tokens[1][num] == '"')&&(!isStart))
                                {
                                    isStart = true;
                                    startIndex = num;
                                }
                                if(startIndex != num)
                                if ((isStart)&&(tokens[1][num]=='"'))
                                {
                                    isStart = false;
                                }
                                if (startIndex != num)
                                if (isStart)
                                {
                                    text += tokens[1][num];
                                }
                                num++;
                            }
                            val = text;
                        }
                        else
                            val = (tokens[1]).Replace(" ", "");
                    }else
                        val = null;
                }
                else
                    val = null;
            }

            return val;
        }

        /// <summary>
        /// Appends an element named Name that carries its text in a value attribute; the GetValue
        /// overload without an attribute name reads this form back.
        /// </summary>
        public static void AddNode(XmlDocument doc, XmlNode root, String Name, String value)
        {
            XmlNode newNode = doc.CreateNode(XmlNodeType.Element, Name, null);
            XmlAttribute attr = doc.CreateAttribute("value");
            attr.Value = value;
            newNode.Attributes.Append(attr);
            root.AppendChild(newNode);
        }
        /// <summary>
        /// The whole document is built in memory and saved only at the end, so a failure while
        /// building leaves the existing file untouched. Exceptions are logged, not rethrown.
        /// </summary>
        private void SaveConfig(String fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // Sections go under a configuration root in the order main, transportSetting,
                // Channel, which are the paths Load selects.
                XmlNode root = doc.CreateNode(XmlNodeType.Element, "configuration", null);
                SetMainProperty(doc, root);
                SetTransportProperty(doc, root);
                SaveChannel(doc, root);

                doc.AppendChild(root);
                doc.Save(fileName);
            }
            catch (Exception e)
            {
                Log.Message(LogLevel.Error, "SaveConfig: " + e.Message);
            }
        }

        /// <summary>
        /// Each Channel entry's ChannelType text, as written by ToString in SaveChannel, is mapped
        /// back to the enum; unknown or missing text counts as serial. Its Property goes only to
        /// the first transport channel of that type. Entries with no matching channel are ignored,
        /// and a repeated type overwrites the earlier one.
        /// </summary>
        private void loadChannel(XmlDocument doc)
        {
            XmlNodeList Channels = doc.SelectNodes("configuration/Channel");
            if (Channels != null)
            {
                for (int i = 0; i < Channels.Count; i++)
                {
                    ChannelType type = ChannelType.serial;
                    XmlNode node = Channels[i];
                    String typeChannel = GetValue(node, "ChannelType");
                    if (typeChannel == "serial")
                    {
                        type = ChannelType.serial;
                    }
                    if (typeChannel == "serial_comun")
                    {
                        type = ChannelType.serial_comun;
                    }
                    if (typeChannel == "tcp")
                    {
                        type = ChannelType.tcp;
                    }
                    if (typeChannel == "tcp_comun")
                    {
                        type = ChannelType.tcp_comun;
                    }
                    if (typeChannel == "tcp_server")
                    {
                        type = ChannelType.tcp_server;
                    }
                    bool isFound = false;
                    for (int c = 0; c < transport.Channels.Count && !isFound; c++)
                    {
                        if (transport.Channels[c].ChannelType == type)
                        {
                            transport.Channels[c].Properties = GetValue(node, "Property");
                            isFound = true;
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Writes one Channel element per transport channel, with its type name and Properties
        /// string.
        /// </summary>
        private void SaveChannel(XmlDocument doc, XmlNode root)
        {
            for (int i = 0; i < transport.Channels.Count; i++)
            {
                XmlNode newNode = doc.CreateNode(XmlNodeType.Element, "Channel", null);
                AddNode(doc, newNode, "ChannelType", transport.Channels[i].ChannelType.ToString());
                AddNode(doc, newNode, "Property", transport.Channels[i].Properties);
                root.AppendChild(newNode);
            }

        }

        /// <summary>
        /// Uses the same type mapping as loadChannel and fills the first matching SettingsList
        /// entry. A missing child element reads as null, which Convert turns into false or 0.
        /// Numbers are parsed with the current culture, the same one ToString uses when
        /// SetTransportProperty writes them.
        /// </summary>
        private void LoadTransportProperty(XmlDocument doc)
        {
            XmlNodeList Channels = doc.SelectNodes("configuration/transportSetting");
            if (Channels != null)
            {
                for (int i = 0; i < Channels.Count; i++)
                {
                    ChannelType type = ChannelType.serial;
                    XmlNode node = Channels[i];
                    String typeChannel = GetValue(node, "ChannelType");
                    if (typeChannel == "serial")
                    {
                        type = ChannelType.serial;
                    }
                    if (typeChannel == "serial_comun")
                    {
                        type = ChannelType.serial_comun;
                    }
                    if (typeChannel == "tcp")
                    {
                        type = ChannelType.tcp;
                    }
                    if (typeChannel == "tcp_comun")
                    {
                        type = ChannelType.tcp_comun;
                    }
                    if (typeChannel == "tcp_server")
                    {
                        type = ChannelType.tcp_server;
                    }
                    bool isFound = false;
                    for (int c = 0; c < transport.SettingsList.Count && !isFound; c++)
                    {
                        if (transport.SettingsList[c].ChannelType == type)
                        {
                            isFound = true;
                            transport.SettingsList[c].EnableForse = Convert.ToBoolean(GetValue(node, "EnableForse"));
                            transport.SettingsList[c].EnableRetry = Convert.ToBoolean(GetValue(node, "EnableRetry"));
                            transport.SettingsList[c].MaxCountRetry = Convert.ToInt32(GetValue(node, "MaxCountRetry"));
                            transport.SettingsList[c].TimeOut = Convert.ToDouble(GetValue(node, "TimeOut"));
                            transport.SettingsList[c].TimeOutFind = Convert.ToDouble(GetValue(node, "TimeOutFind"));
                            transport.SettingsList[c].TimeWait = Convert.ToDouble(GetValue(node, "TimeWait"));
                            transport.SettingsList[c].WaitNewPackTimeOut = Convert.ToDouble(GetValue(node, "WaitNewPackTimeOut"));
                        }
                    }


                }
            }


        }

        private void SetTransportProperty(XmlDocument doc, XmlNode root)
        {
            for (int i = 0; i < transport.SettingsList.Count; i++)
            {
                ChannelSetting setting = transport.SettingsList[i];
                XmlNode newNode = doc.CreateNode(XmlNodeType.Element, "transportSetting", null);
                AddNode(doc, newNode, "ChannelType", setting.ChannelType.ToString());
                AddNode(doc, newNode, "EnableForse", setting.EnableForse.ToString());
                AddNode(doc, newNode, "EnableRetry", setting.EnableRetry.ToString());
                AddNode(doc, newNode, "MaxCountRetry", setting.MaxCountRetry.ToString());
                AddNode(doc, newNode, "TimeOut", setting.TimeOut.ToString());
                AddNode(doc, newNode, "TimeOutFind", setting.TimeOutFind.ToString());
                AddNode(doc, newNode, "TimeWait", setting.TimeWait.ToString());
                AddNode(doc, newNode, "WaitNewPackTimeOut", setting.WaitNewPackTimeOut.ToString());

                root.AppendChild(newNode);
            }

        }

        /// <summary>
        /// Does nothing when there is no main section. Missing numeric entries become 0 through
        /// Convert.ToInt32(null).
        /// </summary>
        private void GetMainConfig(XmlDocument doc)
        {
            XmlNode root = doc.SelectSingleNode("configuration/main");
            if (root != null)
            {

                DevicesFileName = Manager.GetValue(root, "devicesFileName");
                DataFileName = Manager.GetValue(root, "dataFileName");
                // Any stored index is accepted here; ServiceStart clamps it to the channel list.
                SelectChannel = Convert.ToInt32(Manager.GetValue(root, "selectChannel"));
                this.server.ListenerIP = Manager.GetValue(root, "serverIP");
                this.server.ListenerPort = Convert.ToInt32(Manager.GetValue(root, "serverPort"));
                CommunicatorIP = Manager.GetValue(root, "communicatorIP");
                CommunicatorPort = Convert.ToInt32(Manager.GetValue(root, "communicatorPort"));

            }
        }

        /// <summary>
        /// Writes the values GetMainConfig reads, under the same element names.
        /// </summary>
        private void SetMainProperty(XmlDocument doc, XmlNode root)
        {
            XmlNode newNode = doc.CreateNode(XmlNodeType.Element, "main", null);

            AddNode(doc, newNode, "devicesFileName", DevicesFileName);
            AddNode(doc, newNode, "dataFileName", dataFileName);
            AddNode(doc, newNode, "selectChannel", SelectChannel.ToString());
            AddNode(doc, newNode, "serverIP", Server.ListenerIP);
            AddNode(doc, newNode, "serverPort", Server.ListenerPort.ToString());
            AddNode(doc, newNode, "communicatorIP", CommunicatorIP);
            AddNode(doc, newNode, "communicatorPort", CommunicatorPort.ToString());

            root.AppendChild(newNode);

        }


    }
}
