/*
 * Moves framed packets between two shared queues and a serial or TCP link. A Packet builds its
 * text from start symbol, address, command and data, adds a two-digit hex additive checksum and a
 * carriage return, and later checks the reply. EvoTransceiver's worker thread takes packets from
 * SendQueuePacks, writes them through an IChannel, and puts them in ReceiveQueuePacks once a reply
 * passes or the retries run out. Channels deliver frames through OnMessageDeposite and report
 * drops through OnChannelStateChange, which stops the transceiver. StdServer accepts TCP clients
 * as TCPChannel objects, and StdLogger, reached through the static Log, feeds a display queue, a
 * file thread and an event.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GALMEZA
{
    /// <summary>
    /// Groups the nested transport types together with the process-wide state they share: the send
    /// and receive packet queues, the single logger and the default code page 866 encoding.
    /// </summary>
    public class NetKernel
    {        
        /// <summary>
        /// Turns a packet state into the Russian text shown in log lines. Every declared
        /// StatesResult member has a case. Any other number cast to the enum falls to default and
        /// yields "null", the same text as StatesResult.NULL.
        /// </summary>
        public static string ResultToString(StatesResult statesResult)
        {
            string res = "null";
            switch(statesResult)
            {
                case StatesResult.NULL:
                    res = "null";
                    break;
                case StatesResult.Критическая_Ошибка:
                    res = "Критическая ошибка";
                    break;
                case StatesResult.Неправильный:
                    res = "Неправильный";
                    break;
                case StatesResult.Нет_ответа:
                    res = "Нет ответа";
                    break;
                case StatesResult.Нет_События:
                    res = "Нет события";
                    break;
                case StatesResult.Остановлен:
                    res = "Остановлен";
                    break;
                case StatesResult.Ошибка_Адреса:
                    res = "Ошибка_Адреса";
                    break;
                case StatesResult.Ошибка_Длины:
                    res = "Ошибка длины";
                    break;
                case StatesResult.Ошибка_КС:
                    res = "Ошибка КС";
                    break;
                case StatesResult.Ошибка_Пустой:
                    res = "Ошибка пустой";
                    break;
                case StatesResult.Правильный:
                    res = "Правильный";
                    break;
                default:
                    break;
            }
            return res;
        }
        /// <summary>
        /// Состояния транспонта. Транспорт может находиться в состоянии "Работает"
        /// и "Остановлен"
        /// </summary>
        public enum TransceiverStates
        {
            /// <summary>
            /// Work is set only by EvoTransceiver.Start. Stop is the initial state and is restored
            /// by Stop(); the worker loop checks the state on each pass and ends once it is Stop.
            /// </summary>
            Work,
            Stop
        }
        /// <summary>
        /// Возможные состояния посылки. 
        /// Выполнен без ошибок: "Stat_Valid"– "Правильный"; 
        /// В процессе выполнения: "Stat_NotValid"– "Неправильный"; 
        /// Посылка выполнить не удалось: 
        /// "Stat_IsEmpty" – "Ошибка_Пустой"-ответ на команду не получен, посылка пуста; 
        /// "Stat_ErrCS" – "Ошибка_КС"- Ошибка контрольной суммы; 
        /// "Stat_ErrLength"-"Ошибка_Длины" - ошибка длинны пакета; 
        /// "Stat_ErrAddress"–"Ошибка_Адреса"- ошибка адреса;
        /// "Exclamation" – "Нет_ответа";
        /// посылка остановлена: 
        /// "Stop"-остановлена"Остановлена" - посылка остановлена принудительно; 
        /// "Exception"–"Критическая_Ошибка" – Критическая ошибка, посылка остановлена; 
        /// "None"- "Нет_События" - пакет не создан: не заданы настройки для создания пакета; 
        /// "Stat_NONE" – "NULL"– установка по умолчанию, состояние посылки неизвестно
        /// </summary>
        public enum StatesResult
        {
            /// <summary>
            /// NULL has the value 0, so it is the result of a new Packet and what ClearReceive
            /// restores. PreparationTransfer moves a packet to Нет_ответа before it is sent.
            /// </summary>
            NULL,
            Ошибка_Пустой,
            Правильный,
            Неправильный,
            Нет_ответа,
            Ошибка_КС,
            Ошибка_Длины,
            Ошибка_Адреса,
            Остановлен,
            Критическая_Ошибка,
            Нет_События
        }
        /// <summary>
        /// очередь посылок на отправку
        /// </summary>
        public static readonly QueueExt<Packet> SendQueuePacks = new QueueExt<Packet>();
        /// <summary>
        /// очередь принятых посылок
        /// </summary>
        public static readonly QueueExt<Packet> ReceiveQueuePacks = new QueueExt<Packet>();
        /// <summary>
        /// глобальный логгер программы
        /// </summary>
        public static readonly Logger Log = NewLogger();
        /// <summary>
        /// кодировка
        /// </summary>
        public static Encoding encoding = Encoding.GetEncoding(866);

        /// <summary>
        /// TCP-сервер, осуществляет ожидание подключение клиентов
        /// Ведет учет всех подключенных клиентов и контроль за потерей соединения - 
        /// отключение несуществующих клиентов
        /// </summary>
        public class StdServer
        {

            /// <summary>
            /// Label put in front of every log line this server writes; it is fixed at
            /// construction.
            /// </summary>
            readonly string name;

            //данные о точке доступа сервера
            private List<TCPChannel> channels = new List<TCPChannel>();
            /// <summary>
            /// Live list of accepted clients. OnConnect, DoWorks and Dispose change it under
            /// lock(this), so code that enumerates it from another thread should take the same
            /// lock.
            /// </summary>
            public List<TCPChannel> Channels
            {
                get { return channels; }
                set { channels = value; }
            }
            // listener
            private IPEndPoint listenerEndPoint;
            /// <summary>
            /// listenerSocket is null when NewSocketAndBind failed. isDisposed stops OnConnect from
            /// posting another accept, and it makes Dispose do its closing work only once.
            /// </summary>
            private Socket listenerSocket;
            private bool isDisposed;

            /// <summary>
            /// Each callback receives text: onClientAdd gets the client's remote endpoint on the
            /// accept callback thread, and onClientDel gets it on the DoWorks thread. onRequestSend
            /// gets the sent text and target after a UDP send. Handlers run on those threads, not
            /// on the UI thread.
            /// </summary>
            public DelegateMessageObject onClientAdd;
            public DelegateMessageObject onRequestSend;
            public DelegateMessageObject onClientDel;
            /// <summary>
            /// Keeps the DoWorks loop running. Works sets it before the thread starts, and Dispose
            /// clears it, which ends the loop after the current pass.
            /// </summary>
            private bool isWork;
            private string listenerIP;
            private int listenerPort;
            private Encoding encoding = Encoding.GetEncoding(1251);

            public string Name
            {
                get { return name; }
            }
            public bool IsWork
            {
                get { return isWork; }
                set { isWork = value; }
            }
            public string ListenerIP
            {
                get { return listenerIP; }
                set { listenerIP = value; }
            }
            public int ListenerPort
            {
                get { return listenerPort; }
                set { listenerPort = value; }
            }
            /// <summary>
            /// Backlog passed to Listen: the number of pending connections the OS may hold before
            /// they are accepted.
            /// </summary>
            private int maxPendingQueue = 10000;

            /// <summary>
            /// Creates a server that does not listen yet. Start must be called with an address and
            /// port to bind, listen and start the pruning thread.
            /// </summary>
            public StdServer(string name)
            {
                this.name = name;
            }
            /// <summary>
            /// создает новый TCP сервер по заданным параметрам
            /// </summary>
            /// <param name="name"></param>
            /// <param name="IP"></param>
            /// <param name="port"></param>
            public StdServer(string name, string IP, int port)
            {
                this.name = name;
                listenerIP = IP;
                listenerPort = port;
                // IPAddress.Parse throws FormatException on a malformed address. This constructor
                // has no catch, so construction fails rather than logging the error.
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(listenerIP), listenerPort);
                BeginListener(localEndPoint);
            }
            /// <summary>
            /// запускает TCP сервер с заданным адресом и портом
            /// </summary>
            /// <param name="IP"></param>
            /// <param name="port"></param>
            public void Start(string IP,int port)
            {
                // Tears down any previous listener and its channels first. On a fresh server
                // isDisposed is false, so Dispose runs with nothing to close and only sets the
                // flags and logs.
                if (!isDisposed)
                {
                    Dispose();
                }
                // Dispose marks the server disposed; the new listener must accept again.
                isDisposed = false;
                listenerIP = IP;
                listenerPort = port;
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(IP), port);
                BeginListener(localEndPoint);
            }

            /// <summary>
            /// Binds, starts listening and posts the first asynchronous accept. Each accepted
            /// connection is handled in OnConnect, which posts the next accept. Works is called
            /// even when binding failed, so the pruning thread runs even without a listener.
            /// </summary>
            private void BeginListener(IPEndPoint listenerEndPoint)
            {
                if (listenerEndPoint == null)
                {
                    throw new ArgumentNullException("Listener end point is null.");
                }
                this.listenerEndPoint = listenerEndPoint;
                listenerSocket = NewSocketAndBind(this.listenerEndPoint);
                if (listenerSocket != null)
                {
                    Log.Message(LogLevel.Info, "Сервер создан." + listenerEndPoint.ToString() + ". Жду подключения клиентов.");
                    // Listen must come before BeginAccept. OnConnect does not use the state object
                    // passed here; it reads listenerSocket instead.
                    listenerSocket.Listen(maxPendingQueue);
                    listenerSocket.BeginAccept(OnConnect, listenerSocket);
                }
                Works();
            }
           /// <summary>
           /// создает новый  TCP сервер с заданным именем и конечной точкой доступа
           /// </summary>
           /// <param name="name"></param>
           /// <param name="listenerEndPoint"></param>
            public StdServer(string name, IPEndPoint listenerEndPoint)
            {
                this.name = name;
                // This path does not set listenerIP and listenerPort, so ListenerIP and
                // ListenerPort report null and 0 for a server built this way.
                BeginListener(listenerEndPoint);
            }

            /// <summary>
            /// Returns an IPv4 TCP socket bound to the endpoint. When creation or Bind fails, for
            /// example because the port is already in use, it logs the error and returns null, so
            /// callers must check for null.
            /// </summary>
            private Socket NewSocketAndBind(IPEndPoint localEndPoint)
            {
                Socket sock = null;
                try
                {
                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sock.Bind(localEndPoint);
                    Log.Message(LogLevel.Info, name + ". Сокет подключен: " + localEndPoint.ToString());
                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, name + ". NewSocketAndBind: " + ex.Message);
                    return null;
                }
                return sock;
            }

            /// <summary>
            /// Runs on a thread-pool thread for each accepted connection. It wraps the accepted
            /// socket in a TCPChannel, whose constructor starts a receive thread. It adds the
            /// channel under lock(this), so DoWorks and Dispose see a consistent list, and then
            /// notifies onClientAdd. The finally block posts the next BeginAccept even after a
            /// failure, so one bad accept does not stop the server. Once Dispose has run, no new
            /// accept is posted.
            /// </summary>
            private void OnConnect(IAsyncResult asyncResult)
            {
                if (!isDisposed)
                {
                    try
                    {
                        Socket socket = listenerSocket.EndAccept(asyncResult);
                        lock (this)
                        {
                            // clientN is used only in the log line. It is the 1-based position the
                            // new channel takes: 3 when two channels are already listed. After
                            // removals, numbers can repeat.
                            int clientN = channels.Count + 1;
                            TCPChannel channel = new TCPChannel(socket);
                            
                            channels.Add(channel);                            

                            Log.Message(LogLevel.Info,"{0}. Совершено подключение: {1}, Client {2}", name, socket.RemoteEndPoint.ToString(), clientN);
                            if (onClientAdd != null)
                            {
                                string s = channel.RemoteEndPoint.ToString();
                                if (onClientAdd != null)
                                    onClientAdd(s);
                            }                            
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Message(LogLevel.Error, name + ". OnConnect: " + ex);
                    }
                    finally
                    {
                        if (!isDisposed)
                        {
                            listenerSocket.BeginAccept(OnConnect, null);
                        }
                    }
                }
                else
                {
                    // Reached when a pending accept completes after disposal. Dispose then returns
                    // at once because isDisposed is already set.
                    Dispose();
                }
            }

            /// <summary>
            /// Stops the server in two locked phases. The first marks the server disposed and
            /// closes every channel and the listener socket. The second removes the channels that
            /// now report IsConnect false. isWork is cleared before the lock so the DoWorks thread
            /// leaves its loop. A second call returns at the isDisposed check without touching the
            /// list.
            /// </summary>
            public void Dispose()
            {
                isWork = false;
                bool closed = false;
                lock (this)
                {
                    if (isDisposed)
                    {
                        return;
                    }
                    isDisposed = true;
                    // Every channel is closed under the lock. Disconnected ones are removed
                    // afterwards, under it again, since the watcher thread removes too.
                    foreach (TCPChannel channel in channels)
                    {
                        if (channel != null)
                            channel.Close();
                        Log.Message(LogLevel.Info, "{0}. отключение канала связи ", name, channel.Name);
                    }
                    if (listenerSocket != null)
                    {
                        listenerSocket.Close();
                    }
                    Log.Message(LogLevel.Info, "{0} закрытие...", name);
                    // The removal phase below runs only when this call did the shutdown; the early
                    // return above skips it.
                    closed = true;
                }
                if (closed)
                {
                    // Walks back, so a removal skips no channel.
                    lock (this)
                    for (int i = channels.Count - 1; i >= 0; i--)
                    {
                        // A TCPChannel closed in the first phase has a null socket and a cached
                        // isConnect of false. Its IsConnect therefore reports false, and it is
                        // removed here.
                        if (channels[i] != null)
                            if (!channels[i].IsConnect)
                            { 
                                Log.Message(LogLevel.Info, "{0}. удален канал связи {1}", name, channels[i].Name);
                                channels.Remove(channels[i]);
                            }
                    }
                    
                }
            }
            /// <summary>
            /// Starts the pruning thread. A new Thread is a foreground thread by default, so it
            /// keeps the process alive until Dispose clears isWork.
            /// </summary>
            private void Works()
            {
                Thread thread = new Thread(DoWorks);
                isWork = true;
                thread.Start();
            }
            /// <summary>
            /// Polls the channel list about every millisecond and removes at most one disconnected
            /// channel per pass. It fires onClientDel with that channel's remote endpoint before
            /// removing it. The removed flag ends the inner scan, so RemoveAt never shifts the list
            /// under the running index. With channels A (dead) and B (dead), the first pass removes
            /// A and the next pass removes B.
            /// </summary>
            private void DoWorks()
            {
                while (isWork)
                {
                    // OnConnect adds under the same lock.
                    lock (this)
                    if (channels.Count > 0)
                    {
                        int i = 0;
                        bool removed=false;
                        while (i < channels.Count&& !removed)
                        {
                            if (!channels[i].IsConnect)
                            {
                                removed = true;
                                Log.Message(LogLevel.Info, "{0}. удален канал связи {1}", name, channels[i].Name);
                                if (onClientDel != null)
                                {
                                    // The handler is invoked while lock(this) is held, so
                                    // OnConnect and Dispose wait until it returns.
                                    string s = channels[i].RemoteEndPoint.ToString();
                                    onClientDel(s);
                                }
                                    
                                channels.RemoveAt(i);

                            }
                            i++;
                        }

                    }
                    // The sleep is outside the lock, which lets OnConnect and Dispose take it
                    // between passes.
                    Thread.Sleep(1);

                }
            }

            /// <summary>
            /// послыает посылку без подтверждения
            /// </summary>
            /// <param name="address"></param>
            /// <param name="port"></param>
            /// <param name="message"></param>
            /// <param name="errorMessage"></param>
            /// <returns></returns>
            public bool SendRequest(string address,int port, string message, out string errorMessage)
            {
                // Sends one UDP datagram and does not wait for any reply. It reports success once
                // SendTo returns, so true only means the datagram left this host's socket.
                // errorMessage carries text in both cases: the sent message and target on success,
                // or the exception text on failure.
                bool sent = false;
                errorMessage = null;
                try
                {
                    // IPAddress.Parse throws on a malformed address. The catch below turns that
                    // into false, with the parse error in errorMessage.
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(address), port);

                    if (endPoint != null)
                    {
                        Socket sockclient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                        // ASCII encoding gives one byte per character and maps every character
                        // outside 0–127 to '?'.
                        byte[] buffer = System.Text.Encoding.ASCII.GetBytes(message);

                        sockclient.SendTo(buffer, endPoint);
                        sockclient.Close();
                        if (onRequestSend != null)
                        {
                            onRequestSend(message + " --> " + endPoint.ToString());
                        }
                        errorMessage = "Сообщение отправлено '" + message + "' --> " + endPoint;
                        NetKernel.Log.Message(LogLevel.Send, string.Format("Send {0} to '{1}'", message, endPoint));
                        sent = true;
                    }
                    else
                    {
                        sent = false;
                    }
                }
                catch (Exception ex)
                {
                    sent = false;
                    errorMessage = "ошибка отправки: " + ex.Message;
                    NetKernel.Log.Message(LogLevel.Error, "ошибка отправки: " + ex.Message);
                }
                return sent;
            }
        }
        /// <summary>
        /// Посылка. Система построена вокруг посылки. Трансивер передает данные, создавая посылки.
        /// Новая посылка поступает в очередь отправки. 
        /// Потом посылка с полученным ответом ставится в очередь принятых посылок.
        /// 
        /// Посылка состоит из строки данных, которая формируется из частей посылки -
        /// стартовый символ, адрес, команда, данные, КС и конечный байт 0х0D.
        /// 
        /// Посылка сама вычисляет свое состояние по полученному ответу -
        /// ошибки длины, несовпадения КС, несовпадения адреса
        /// </summary>
        public sealed class Packet
        {
            /// <summary>
            /// Code page 866 turns the transfer string into bytes and replies back into text. It
            /// maps each byte to one char, so string indexes line up with byte positions in the
            /// checksum and address checks.
            /// </summary>
            public static Encoding encoding = Encoding.GetEncoding(866);

            /// <summary>
            /// системный ID пакета данных
            /// </summary>
            int id;
            /// <summary>
            /// Id affects SetKey only when it is 1001. Setting it through this property does not
            /// rebuild the key.
            /// </summary>
            public int Id
            {
                get { return id; }
                set { id = value; }
            }
            /// <summary>
            /// The name is part of the key. Cheak also uses it to pick a different address check
            /// when it equals "новый_адрес".
            /// </summary>
            string name;
            /// <summary>
            /// адресс принимающего устройства
            /// </summary>
            string address_r;
            /// <summary>
            /// адресс транслирующего устройства
            /// </summary>
            string address_w;
            /// <summary>адресс группы
            /// 
            /// </summary>
            string address_g;

            /// <summary>
            /// Read-mode parts: the start symbol, the command text, whether a reply is expected and
            /// the exact reply length Cheak demands. The expects-reply flag is true by default,
            /// unlike the write and group flags. A length of 0 disables the length check.
            /// </summary>
            string symbol_r;
            string com_r;
            bool enableAnswer_r = true;
            int length_r;

            /// <summary>
            /// Write-mode counterparts, used when EnableWrite is set. enableAnswer_w starts false.
            /// </summary>
            string symbol_w;
            string com_w;
            bool enableAnswer_w ;
            int length_w ;


            /// <summary>
            /// Group-write counterparts. SetParams always resets enableAnswer_g to false and
            /// length_g to 0, so a group write expects no reply unless EnableAnswer_G is set
            /// afterwards.
            /// </summary>
            string symbol_g;
            string com_g;
            bool enableAnswer_g;
            int length_g;

            /// <summary>
            /// transferString is the framed text built by PreparationTransfer, and buff holds its
            /// bytes for the channel. answerValue and receiveBytes hold the last reply stored by
            /// SetReceiveBytes.
            /// </summary>
            string transferString;
            string answerValue;
            byte[] receiveBytes;
            string data;
            string helpData;
            byte[] buff;
            /// <summary>
            /// These flags select which address, symbol, command and length a packet uses. When
            /// they are set through the Enable properties, at most one of them is true, because
            /// each setter clears the other two.
            /// </summary>
            bool enableRead;
            bool enableWrite;
            bool enableWriteGroup;
            /// <summary>
            /// Reply start symbol. AnswerSymbol exposes it as the byte 126, and SendCurrentPacket
            /// hands that to the channel as StartByte on plain serial and TCP links.
            /// </summary>
            char answerSymbol = '~';
            /// <summary>
            /// Starts as NULL (value 0). PreparationTransfer, ClearReceive, Deductive, Cheak and
            /// the Result setter change it.
            /// </summary>
            StatesResult result;
            /// <summary>
            /// Named "No name" with no addresses, so SetKey makes the key equal to the name until
            /// Address or SetParams supplies a receiver address.
            /// </summary>
            public Packet()
            {
                name = "No name";
                SetKey();
            }
            /// <summary>
            /// Copies only the addressing and per-mode settings. In the copy, id, data, help data,
            /// mode flags, reply and result start at their defaults.
            /// </summary>
            public Packet(Packet pack)
                {
                    CopyParams(pack);
                }
            /// <summary>
            /// Overwrites the addressing and per-mode fields from pack and rebuilds the key. Other
            /// fields, such as id and data, keep this packet's values, so the new key uses the
            /// copied address and name with this packet's own id.
            /// </summary>
            public void CopyParams(Packet pack)
            {
                address_r = pack.address_r;
                address_w = pack.address_w;
                address_g = pack.address_g;
                name = pack.name;

                symbol_r = pack.symbol_r;
                com_r = pack.com_r;
                this.enableAnswer_r = pack.enableAnswer_r;
                length_r = pack.length_r;
                
                symbol_w = pack.symbol_w;
                com_w = pack.com_w;
                this.enableAnswer_w = pack.enableAnswer_w;
                length_w = pack.length_w;
                symbol_g = pack.symbol_g;
                com_g = pack.com_g;
                this.enableAnswer_g = pack.enableAnswer_g;
                length_g = pack.length_g;
                SetKey();
            }
            /// <summary>
            /// команда чтения, работает с адресом приемочного оборудования
            /// </summary>
            public bool EnableRead
            {
                get
                {
                    return enableRead;
                }
                set
                {
                    // Any assignment, even false, clears the write and group flags. Setting
                    // EnableRead = false therefore leaves no mode selected, and isEnableAnswer
                    // then returns false.
                    enableRead = value;
                    enableWrite = false;
                    enableWriteGroup = false;
                }
            }
            /// <summary>
            /// команда записи, работает с адресом трансмиттирующего оборудования
            /// Значение:
            /// false
            /// </summary>
            public bool EnableWrite
            {
                get
                {
                    return enableWrite;
                }
                set
                {
                    // Clears read and group mode, so write is the only mode when value is true.
                    enableWrite = value;
                    enableRead = false;
                    enableWriteGroup = false;
                }
            }
            /// <summary>
            /// команда записи в группу, работает с адресом группы
            /// Значение:
            /// false
            /// </summary>
            public bool EnableWriteGroup
            {
                get
                {
                    return enableWriteGroup;
                }
                set
                {
                    // Clears write and read mode, so group write is the only mode when value is
                    // true.
                    enableWriteGroup = value;
                    enableWrite = false;
                    enableRead = false;
                }
            }
            /// <summary>
            /// результат выполнения
            /// </summary>
            public StatesResult Result
            {
                get
                {
                    return result;
                }
                set
                {
                    result = value;
                }
            }
            /// <summary>
            /// адресс принимающего устройства
            /// </summary>
            public string Address_R
            {
                get
                {
                    return address_r;
                }
                set
                {
                    // Setting an address here does not rebuild Key. Address() and SetParams do, so
                    // equality keeps using the old key until one of them runs.
                    address_r = value;
                }
            }
            /// <summary>
            /// адресс транслирующего устройства
            /// </summary>
            public string Address_W
            {
                get
                {
                    return address_w;
                }
                set
                {
                    address_w = value;
                }
            }
            /// <summary>
            /// адрес группы
            /// </summary>
            public string Address_G
            {
                get
                {
                    return address_g;
                }
                set
                {
                    address_g = value;
                }
            }
            /// <summary>
            /// имя посылки
            /// </summary>
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }
            /// <summary>
            /// Read-only. Only PreparationTransfer sets it, and the value includes the checksum and
            /// the closing carriage return.
            /// </summary>
            public string TransferString
            {
                get
                {
                    return transferString;
                }
            }
            /// <summary>
            /// кодовая команда на чтение
            /// </summary>
            public string Com_R
            {
                get
                {
                    return com_r;
                }
                set
                {
                    com_r = value;
                }
            }
            /// <summary>
            /// кодовая команда на запись
            /// </summary>
            public string Com_W
            {
                get
                {
                    return com_w;
                }
                set
                {
                    com_w = value;
                }
            }
            /// <summary>
            /// кодовая команда на запись в группу
            /// </summary>
            public string Com_G
            {
                get
                {
                    return com_g;
                }
                set
                {
                    com_g = value;
                }
            }
            /// <summary>
            /// длинна ответа на команду на чтение
            /// </summary>
            public int Length_R
            {
                get
                {
                    return this.length_r;
                }
                set
                {
                    this.length_r = value;
                }
            }
            /// <summary>
            /// длинна ответа на команду на запись
            /// </summary>
            public int Length_W
            {
                get
                {
                    return this.length_w;
                }
                set
                {
                    this.length_w = value;
                }
            }
            /// <summary>
            /// длинна ответа на команду на запись в группу
            /// </summary>
            public int length_G
            {
                get
                {
                    return this.length_g;
                }
                set
                {
                    this.length_g = value;
                }
            }
            /// <summary>
            /// Bytes written by EvoTransceiver.Send. It stays null until PreparationTransfer
            /// succeeds, and Send skips a packet whose Buffer is null.
            /// </summary>
            public byte[] Buffer
            {
                get
                {
                    return buff;
                }
            }
            /// <summary>
            /// данные, передаваемые в трансивер
            /// </summary>
            public string Data
            {
                get
                {
                    return data;
                }
                set
                {
                    // Data is appended after the command in PreparationTransfer. For a packet
                    // named "новый_адрес", it is also the text Cheak expects at reply positions
                    // 1–3.
                    data = value;
                }
            }
            /// <summary>
            /// вспомогательные данные посылки в виде строки
            /// </summary>
            public string HelpData
            {
                get
                {
                    return helpData;
                }
                set
                {
                    helpData = value;
                }
            }
            /// <summary>
            /// строковый ответ
            /// </summary>
            public string Answer
            {
                get
                {
                    // Text decoded from the last reply. It is null after ClearReceive or
                    // PreparationTransfer, and when a null or empty reply was stored.
                    return answerValue;
                }
            }
            /// <summary>
            /// массив полученных байт ответа
            /// </summary>
            public byte[] ReceiveBytes
            {
                get
                {
                    return receiveBytes;
                }
                set
                {
                    receiveBytes = value;
                }
            }
            /// <summary>
            /// стартовый символ язвета на команду
            /// </summary>
            public byte AnswerSymbol
            {
                get
                {
                    return (byte)(answerSymbol);
                }
                set
                {
                    // Convert.ToChar(byte) gives the char with the same code, e.g. 126 back to
                    // '~', so the getter and setter mirror each other.
                    answerSymbol = System.Convert.ToChar(value);
                }
            }
            /// <summary>
            /// разрешен ответ на команду
            /// </summary>
            public bool isEnableAnswer
            {
                get
                {
                    // Reads the expects-reply flag of the selected mode. With no mode selected no
                    // reply is awaited, so CheckForNoAnswer moves on without queuing the packet as
                    // failed.
                    if (enableRead)
                        return enableAnswer_r;
                    if (enableWrite)
                        return enableAnswer_w;
                    if (enableWriteGroup)
                        return enableAnswer_g;
                    return false;
                }
            }
            public bool EnableAnswer_R
            {
                get
                {
                    return this.enableAnswer_r;
                }
                set
                {
                    this.enableAnswer_r = value;
                }
            }
            public bool EnableAnswer_W
            {
                get
                {
                    return this.enableAnswer_w;
                }
                set
                {
                    this.enableAnswer_w = value;
                }
            }
            public bool EnableAnswer_G
            {
                get
                {
                    return this.enableAnswer_g;
                }
                set
                {
                    this.enableAnswer_g = value;
                }
            }
            public string Symbol_R
            {
                get
                {
                    return symbol_r;
                }
                set
                {
                    symbol_r = value;
                }
            }
            public string Symbol_W
            {
                get
                {
                    return symbol_w;
                }
                set
                {
                    symbol_w = value;
                }
            }
            public string Symbol_G
            {
                get
                {
                    return symbol_g;
                }
                set
                {
                    symbol_g = value;
                }
            }
            /// <summary>
            /// очищает ответ
            /// </summary>
            public void ClearReceive()
            {
                // SendCurrentPacket calls this right after writing, so a reply to an earlier send
                // is not taken for the new one. The result stays NULL until Cheak or
                // CheckForNoAnswer runs.
                answerValue = null;
                receiveBytes = null;
                result = StatesResult.NULL;
            }
            /// <summary>
            /// назначает байтовый ответ и на основании него строковый ответ
            /// </summary>
            /// <param name="b"></param>
            /// <param name="ofset"></param>
            /// <param name="length"></param>
            public void SetReceiveBytes(byte[] b, int ofset, int length)
            {
                try
                {
                    // The whole of b is decoded and copied, so callers pass an array holding just
                    // the reply. Null or empty input leaves both reply fields null, which Cheak
                    // reports as Нет_ответа.
                    answerValue = null;
                    receiveBytes = null;
                    if (b != null && b.Length > 0)
                    {
                        answerValue = encoding.GetString(b, 0, b.Length);
                        receiveBytes = new byte[b.Length];
                        // A private copy is kept so that later changes to the caller's buffer do
                        // not alter the stored reply.
                        Array.Copy(b, receiveBytes,b.Length);                        
                    }
                }
                catch (Exception ex)
                {
                    answerValue = null;
                    receiveBytes = null;
                    Log.Message(LogLevel.Error, "Packet::SetBuff() error" + ex.Message);
                }
            }
            /// <summary>
            /// Конфигуратор адресов
            /// </summary>
            /// <param name="r_adress"></param>
            /// <param name="w_adress"></param>
            /// <param name="g_adress"></param>
            public void Address(string r_adress, string w_adress, string g_adress)
            {
                address_r = r_adress;
                address_w = w_adress;
                address_g = g_adress;
                // Rebuilds the key because the receiver address is part of it. For example,
                // receiver address "001" and name "energy" give the key "001energy".
                SetKey();
            }
            /// <summary>
            /// Builds the frame for the selected mode as start symbol + address + command + data,
            /// then appends a two-hex-digit checksum and a carriage return, and stores both the
            /// text and its bytes. With symbol "#", address "001", command "R" and no data, the
            /// body is "#001R". Its bytes sum to 35+48+48+49+82 = 262, which wraps to 6 in a byte,
            /// so the checksum is "06" and the frame is "#001R06" plus byte 13. Also marks the
            /// packet Нет_ответа.
            /// </summary>
            public void PreparationTransfer()
            {

                try
                {
                    // With no mode selected, none of these branches runs and transferString keeps
                    // its previous value. If it was never set, GetBytes receives null and throws;
                    // the error is only logged, and buff is left unchanged.
                    if (enableRead)
                    {
                        transferString = symbol_r + address_r + com_r + data;
                    }
                    if (enableWrite)
                    {
                        transferString = symbol_w + address_w + com_w + data;
                    }
                    if (enableWriteGroup)
                    {
                        transferString = symbol_g + address_g + com_g + data;
                    }
                    answerValue = null;
                    result = StatesResult.Нет_ответа;
                    byte[] terminator = new byte[] { 13 };
                    // The checksum is computed on the encoded bytes rather than on the chars, so
                    // it matches what the device receives.
                    byte[] transferBytes = encoding.GetBytes(transferString);
                    string s = GenerateCS(transferBytes);
                    transferString = transferString + s + encoding.GetString(terminator);
                    buff = encoding.GetBytes(transferString);
                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, "Packet::PreparationTransfer() error" + ex.Message);
                }
            }
            /// <summary>
            /// Frames a ready-made body s the same way but skips the mode fields: s, then the
            /// checksum, then a carriage return. For s = "#001R" the result is "#001R06" plus byte
            /// 13, as in the overload above.
            /// </summary>
            public void PreparationTransfer(string s)
            {
                 
                try
                {
                    answerValue = null;
                    result = StatesResult.Нет_ответа;
                    transferString = s;
                    byte[] terminator = new byte[] { 13 };
                    byte[] transferBytes = encoding.GetBytes(transferString);
                    string check_cc = GenerateCS(transferBytes);
                    transferString = transferString +check_cc + encoding.GetString(terminator);
                    buff = encoding.GetBytes(transferString);

                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, "Packet::PreparationTransfer() error" + ex.Message);
                }
            }
            /// <summary>
            /// генерирует КС для строки
            /// </summary>
            /// <param name="s">строка</param>
            /// <returns>КС</returns>
            public string GenerateCS(string s)
            {
                // Adds the low 8 bits of each character into a byte, wrapping modulo 256, and
                // prints the sum in upper-case hex padded to two digits: a sum of 271 wraps to 15
                // and gives "0F". For characters above 255 the cast drops the high bits, so the
                // result can differ from GenerateCS(encoding.GetBytes(s)).
                byte check_cc = 0;
                for (int i=0; i<s.Length;i++)
                {
                    check_cc+= (byte)s[i];
                }
                string res = string.Format("{0:X}", check_cc);
                if (res.Length < 2)
                    res = "0" + res;
                return res;
            }
            /// <summary>
            /// The same additive checksum over raw bytes; PreparationTransfer, Deductive and Cheak
            /// use this form. An empty array sums to 0 and gives "00".
            /// </summary>
            public string GenerateCS(byte[] s)
            {
                byte check_cc = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    check_cc += s[i];
                }
                string res = string.Format("{0:X}", check_cc);
                if (res.Length < 2)
                    res = "0" + res;
                return res;
            }
            /// <summary>
            /// внутренняя конфигурация инструмента
            /// </summary>
            /// <param name="R_address"></param>
            /// <param name="W_address"></param>
            /// <param name="G_address"></param>
            /// <param name="Name"></param>
            /// <param name="R_start"></param>
            /// <param name="R_com_symbol"></param>
            /// <param name="R_enableAnswer"></param>
            /// <param name="R_length"></param>
            /// <param name="W_start"></param>
            /// <param name="W_com_symbol"></param>
            /// <param name="W_enableAnswer"></param>
            /// <param name="W_length"></param>
            /// <param name="G_start"></param>
            /// <param name="G_com_symbol"></param>
            /// <param name="ID"></param>
            public void SetParams(string R_address, string W_address, string G_address, string Name,
                string R_start, string R_com_symbol, bool R_enableAnswer, int R_length,
                string W_start, string W_com_symbol, bool W_enableAnswer, int W_length,
                string G_start, string G_com_symbol, int ID)
            {
                address_r = R_address;
                address_w = W_address;
                address_g = G_address;
                name = Name;
                symbol_r = R_start;
                com_r = R_com_symbol;
                this.enableAnswer_r = R_enableAnswer;
                this.length_r = R_length;
                symbol_w = W_start;
                com_w = W_com_symbol;
                this.enableAnswer_w = W_enableAnswer;
                this.length_w = W_length;
                symbol_g = G_start;
                com_g = G_com_symbol;
                // The group reply flag and length do not come from parameters. A packet configured
                // here expects no group-write reply and skips the length check in group mode.
                enableAnswer_g = false;
                length_g = 0;
                // id is assigned before SetKey so that the id-1001 rule in SetKey sees the new
                // value.
                id = ID;
                SetKey();
            }

            /// <summary>
            /// Identity used by Equals, GetHashCode and ToString. SetKey rebuilds it, or the Key
            /// setter replaces it directly.
            /// </summary>
            string key;

            public string Key
            {
                get { return key; }
                set { key = value; }
            }
            
            /// <summary>
            /// Builds the key from the receiver address and name, e.g. "001" + "energy" =
            /// "001energy"; without a receiver address the key is just the name. For id 1001 with a
            /// stored reply longer than 7 characters, the key becomes reply characters 1–3, then
            /// "00000", then the id: a reply beginning "~123" gives "123000001001". That branch
            /// applies only when SetKey runs on a packet that already holds a reply, through
            /// Address, CopyParams or SetParams.
            /// </summary>
            void SetKey()
            {
                if (address_r!=null)
                {
                    string k = address_r + name;                    
                    if (id == 1001)
                    {
                        if (answerValue!=null && answerValue.Length>7)
                        k = answerValue.Substring(1, 3) + "00000" + id;
                    }
                    key = k;
                }
                else
                {
                    key = name;
                }
            }
            public override string ToString()
            {
                return Key;
            }
            

            #region Equals
            /// <summary>
            /// Two packets are equal when their keys match. Packets with the same receiver address
            /// and name therefore count as the same packet in collections, whatever their id, data
            /// or reply.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool result = false;
                Packet packet = obj as Packet;
                if (packet != null)
                {
                    if (packet.Key == Key)
                        result = true;
                }
                return result;
            }
            /// <summary>
            /// Hashes the key, so equal packets hash alike. Calling Address or SetParams, or
            /// setting Key, while the packet is in a hash set or dictionary changes its hash.
            /// </summary>
            public override int GetHashCode()
            {
                
                return Key.GetHashCode();
            }
            #endregion
            /// <summary>
            /// Rates a reply by checksum only, without Cheak's address and exact-length checks. A
            /// null reply gives Нет_ответа, and 4 characters or fewer gives Ошибка_Длины. Otherwise
            /// the checksum of all but the last three characters is compared with the two
            /// characters before the last. For the reply "~0010F" plus byte 13, the body "~001"
            /// sums to 126+48+48+49 = 271, which wraps to 15, "0F", so the result is Правильный.
            /// </summary>
            public void Deductive()
            {
                try
                {
                    string s = Answer;
                    if (s != null)
                    {
                        if (s.Length > 4)
                        {
                            string checksum = GenerateCS(encoding.GetBytes(s.Substring(0, s.Length - 3)));
                            if ((checksum != s.Substring(s.Length - 3, 2)))
                            {
                                result = StatesResult.Ошибка_КС;                                
                            }
                            else
                            {
                                result = StatesResult.Правильный;
                            }
                        }
                        else
                        {
                            result = StatesResult.Ошибка_Длины;
                        }
                    }
                    else
                    {
                        result = StatesResult.Нет_ответа;
                    }
                }
                catch (Exception ex)
                {
                    result = StatesResult.Критическая_Ошибка;
                    Log.Message(LogLevel.Error, "Packet::Deductive() error" + ex.Message);
                }
            }
            /// <summary>
            /// проверяет посылку
            /// </summary>
            public void Cheak()
            {
                // Starts from Правильный and lets each failed check overwrite it, so the last
                // failing check wins; an address error can be replaced by a length or checksum
                // error below. A null reply gives Нет_ответа, and any exception gives
                // Критическая_Ошибка.
                result = StatesResult.Правильный;
                try
                {
                    string s = Answer;
                    if (s != null)
                    {
                        // The expected length comes from the selected mode. A length of 0, or no
                        // mode at all, skips both the length check and the checksum check.
                        int length = 0;
                        if (enableRead)
                            length = length_r;
                        if (enableWrite)
                            length = length_w;
                        if (enableWriteGroup)
                            length = length_g;
                        //чтение
                        if (enableRead)
                        {
                            // In read mode, the three characters after the start symbol must equal
                            // the first three of the receiver address; reply "~0010F" and address
                            // "001" match on "001". A reply of 4 characters or fewer is a length
                            // error. An address shorter than three characters makes Substring
                            // throw, which ends as Критическая_Ошибка.
                            if (s != null && s.Length > 4)
                            {
                                string replyAddress = s.Substring(1, 3);
                                string ownAddress = address_r.Substring(0, 3);
                                if ((replyAddress != ownAddress))
                                    result = StatesResult.Ошибка_Адреса;
                            }
                            else
                            {
                              result = StatesResult.Ошибка_Длины;
                            }
                        }
                        //запись в трансмиттер
                        if (enableWrite)
                        {
                            if (s != null && s.Length > 4)
                            {
                                // A packet with this name compares reply characters 1–3 with Data
                                // instead of with the write address.
                                if (this.name == "новый_адрес")
                                {
                                    if (s.Substring(1, 3) != data)
                                        result = StatesResult.Ошибка_Адреса;
                                }                                
                                else
                                if ((s.Substring(1, 3) != address_w.Substring(0, 3)))
                                result = StatesResult.Ошибка_Адреса;
                            }
                            else
                            {
                               result = StatesResult.Ошибка_Длины;                                
                            }
                        }
                       
                        // The checksum is checked only when the reply has exactly the configured
                        // length. With length 7, the reply "~0010F" plus byte 13 goes on to the
                        // checksum test, while a 6-character reply returns Ошибка_Длины at once.
                        // The checksum rule is the same as in Deductive.
                        if (s != null && s.Length == length)
                        {
                            string checksum = GenerateCS(encoding.GetBytes(s.Substring(0, s.Length - 3)));
                            if ((checksum != s.Substring(s.Length - 3, 2)))
                            {
                                result = StatesResult.Ошибка_КС;                                
                            }
                        }
                        else if (length != 0)
                        {
                            result = StatesResult.Ошибка_Длины;
                            return;
                        }                        

                    }
                    else
                    {
                        result = StatesResult.Нет_ответа;
                    }
                }
                catch (Exception ex)
                {
                    result = StatesResult.Критическая_Ошибка;
                    Log.Message(LogLevel.Error, "Packet::Cheak() error" + ex.Message);
                }
            }
        }
        /// <summary>
        /// сканер пакета
        /// </summary>
        public class Scaner
        {
            /// <summary>
            /// State kept between calls. Once a start byte is found, enableScan stays true and
            /// startBytePosition remembers where it was, so a later call can find the end byte in
            /// the same buffer.
            /// </summary>
            bool enableScan = false;
            int startBytePosition;
            /// <summary>
            /// сканирует входной буфер, на нахождение сообщений, 
            /// обрамленных стартовым и конечным байтом
            /// Ищет начало пакета, ищет конец пакета.
            /// Потом режет посылку и отправляет в резульат
            /// </summary>
            /// <param name="inbuffer"></param>
            /// <param name="offset"></param>
            /// <param name="count"></param>
            /// <param name="startByte"></param>
            /// <param name="finByte"></param>
            /// <param name="b"></param>
            /// <returns></returns>
            public bool EvoScan(byte[] inbuffer, int offset, int count, byte startByte, byte finByte, out byte[] b)
            {
                // Searches inbuffer[offset .. offset+count) for startByte and then for finByte
                // after it; on success it returns the bytes from start through end inclusive in b.
                // With inbuffer {0, 126, 48, 49, 13}, offset 0, count 5, start 126 and end 13, the
                // start is at 1 and the end at 4, so b is {126, 48, 49, 13}. Without an end byte
                // it returns false and keeps the start position, so the next call must pass the
                // same buffer. Exceptions are logged and give false.
                bool result = false;
                b = null;
                try
                {
                    //ищет начало пакета
                    if (!enableScan)
                    {
                        int i;
                        int length = count + offset;
                        for (i = offset; i < (length); i++)
                            if (inbuffer[i] == startByte)
                                break;
                        if (i < length)
                        {
                            enableScan = true;
                            startBytePosition = i;
                        }

                    }
                    //ищет конец пошли
                    if (enableScan)
                    {
                        int i;
                        int length = count + offset;
                        for (i = startBytePosition + 1; i < (length); i++)
                            if (inbuffer[i] == finByte)
                                break;
                        if (i < length)
                        {
                            int frameLength = (i + 1 - startBytePosition);
                            b = new byte[frameLength];
                            Array.Copy(inbuffer, startBytePosition, b, 0, frameLength);
                            // The whole input buffer is zeroed after a frame is taken. Bytes that
                            // followed the end byte are discarded, and the next search works on
                            // fresh data.
                            Array.Clear(inbuffer, 0, inbuffer.Length);
                            enableScan = false;
                            startBytePosition = 0;
                            result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, "ProTransceiver::Scaner() error " + ex.Message);
                }
                return result;
            }
        }
        /// <summary>
        /// потокобезопасная очередь с ожиданием элементов
        /// </summary>
        /// <typeparam name="Item"></typeparam>
        public class Queue<Item> : IDisposable
        {
            /// <summary>
            /// Inner queue guarded by lock(this). Waiting readers block on the same monitor, and
            /// PulseAll in Deposit, Clear and Dispose wakes them.
            /// </summary>
            private readonly System.Collections.Generic.Queue<Item> queue = new System.Collections.Generic.Queue<Item>();
            private bool disposed;

            /// <summary>
            /// Read without taking the lock, so it is only a snapshot that other threads may change
            /// at once.
            /// </summary>
            public int Count
            {
                get { return queue.Count; }
            }
            /// <summary>
            /// помещает элемент в очередь
            /// </summary>
            /// <param name="item"></param>
            /// <returns></returns>
            public bool Deposit(Item item)
            {
                // Refuses the item and returns false once the queue is disposed. Otherwise it
                // enqueues the item and wakes every waiting Fetch so that one of them can take it.
                lock (this)
                {
                    if (disposed)
                        return false;
                    queue.Enqueue(item);
                    Monitor.PulseAll(this);
                    return true;
                }
            }
            /// <summary>
            /// Blocks until an item arrives or the queue is disposed. After disposal it returns
            /// false with the default item, because Dispose also empties the queue.
            /// </summary>
            private bool Fetch(out Item item)
            {
                lock (this)
                {
                    while (!disposed && queue.Count == 0)
                    {
                        Monitor.Wait(this);
                    }
                    if (queue.Count > 0)
                    {
                        item = queue.Dequeue();
                        return true;
                    }
                    item = default(Item);
                    return false;
                }
            }
            /// <summary>
            /// получает элемент из очереди, ожидая его не дольше заданного времени
            /// </summary>
            /// <param name="item"></param>
            /// <param name="millisecondsTimeout"></param>
            /// <returns></returns>
            public bool Fetch(out Item item, int millisecondsTimeout)
            {
                // A non-negative timeout waits at most that many milliseconds, measured against a
                // fixed end time, so wakeups that find the queue still empty do not extend the
                // wait. With 200 ms, a pulse after 150 ms that finds nothing waits only the
                // remaining 50 ms. -1 waits without limit, and any other negative value throws
                // ArgumentOutOfRangeException.
                if (millisecondsTimeout >= 0)
                {
                    DateTime endTime = DateTime.Now.AddMilliseconds(millisecondsTimeout);
                    lock (this)
                    {
                        TimeSpan remain = endTime - DateTime.Now;
                        // With a timeout of 0, the remaining time is already at or below zero, so
                        // the queue is checked once and the call returns at once if it is empty.
                        while (!disposed && queue.Count == 0 && remain >= TimeSpan.Zero)
                        {
                            Monitor.Wait(this, remain);
                            remain = endTime - DateTime.Now;
                        }
                        if (queue.Count > 0)
                        {
                            item = queue.Dequeue();
                            return true;
                        }
                        item = default(Item);
                        return false;
                    }
                }
                if (millisecondsTimeout == -1)
                    return Fetch(out item);
                throw new ArgumentOutOfRangeException("Invalid value of millisecondsTimeout = " + millisecondsTimeout);
            }
            /// <summary>
            /// Empties the queue and wakes the waiters, which find nothing and keep waiting until
            /// their timeout. On a disposed queue it does nothing.
            /// </summary>
            public void Clear()
            {
                lock (this)
                {
                    if (disposed)
                        return;
                    queue.Clear();
                    Monitor.PulseAll(this);
                }
            }
            /// <summary>
            /// Marks the queue disposed, empties it and wakes every waiter, which then returns
            /// false; later Deposit calls are refused. Repeated calls return early.
            /// </summary>
            public void Dispose()
            {
                lock (this)
                {
                    if (disposed)
                        return;
                    queue.Clear();
                    disposed = true;
                    Monitor.PulseAll(this);
                }
            }
            /// <summary>
            /// Runs Dispose when the queue is collected without having been disposed.
            /// </summary>
            ~Queue()
            {
                Dispose();
            }
        }
        /// <summary>
        /// трансивер - механизм приема-передачи посылок
        /// </summary>
        public class EvoTransceiver
        {
            /// <summary>
            /// тип подключения
            /// </summary>
            ConnectType connectType;
            /// <summary>
            /// Chooses the framing. line_SerialTCP sends the packet bytes as they are, while
            /// communicator_RS485 and communicator_radio wrap them in an escaped envelope on send
            /// and strip it on receive. SetChannel resets this to line_SerialTCP, so a communicator
            /// type must be set after the channel.
            /// </summary>
            public ConnectType ConnectType
            {
                get { return connectType; }
                set { connectType = value; }
            }
            /// <summary>
            /// состояния трансивера
            /// </summary>
            TransceiverStates state = TransceiverStates.Stop;
            /// <summary>
            /// текущие установки для трансивера
            /// </summary>
            ChannelSetting setting = null;
            /// <summary>
            /// Copy of the channel's settings made by SetChannel. Start refuses to run while it is
            /// null, and the worker reads TimeOut, MaxCountRetry, EnableRetry, EnableForse and
            /// WaitNewPackTimeOut from it on every pass.
            /// </summary>
            public ChannelSetting CurrentSetting
            {
                get { return setting; }
                set { setting = value; }
            }

            /// <summary>
            /// Start calls it with null first, before any of its checks.
            /// </summary>
            public DelegateMessageString functionMessage;
            IChannel channel;
            public IChannel GetChannel
            {
                get { return channel; }
            }
            public NetKernel.TransceiverStates States
            {
                get { return state; }
            }
            /// <summary>
            /// True when a reply arrived for the current send. SendCurrentPacket clears it and
            /// Receive sets it. Start sets it to true so the first pass does not count a missing
            /// reply.
            /// </summary>
            bool answerGet;
            /// <summary>
            /// Performance-counter tick of the last send or queue fetch. A value of 0 makes the
            /// receive timeout count as expired at once; Start and the EnableForse path use this so
            /// the worker can move on immediately.
            /// </summary>
            long sendTime;
            Thread transmitterThread;
            /// <summary>
            /// Counter ticks per second from QueryPerformanceFrequency, used to turn tick
            /// differences into milliseconds.
            /// </summary>
            long frequency;
            /// <summary>
            /// Number of repeats already made for the current packet. While it is above 0,
            /// GetCurrentPacket keeps the same packet instead of fetching a new one.
            /// </summary>
            int countRetry;
            Packet currentPacket;
            /// <summary>
            /// Set by Receive while it handles a reply; the worker skips its timeout check while
            /// this is true.
            /// </summary>
            bool isReseiveWork;
            DateTime timeStart;
            DateTime timeEnd;
            TimeSpan timeWork;
            /// <summary>
            /// While running, timeEnd is DateTime.MinValue and the duration grows from timeStart.
            /// After Stop it is the fixed span from start to stop. A value assigned through the
            /// setter is overwritten by the next get.
            /// </summary>
            public TimeSpan TimeWork
            {
                get
                {
                    if (timeEnd == DateTime.MinValue)
                        timeWork = DateTime.Now - timeStart;
                    else
                        timeWork = timeEnd - timeStart;
                    return timeWork;
                }
                set { timeWork = value; }
            }

            /// <summary>
            /// Equal start and end times make TimeWork report zero before the first Start.
            /// </summary>
            public EvoTransceiver()
            {
                Performance.QueryPerformanceFrequency(out frequency);
                timeWork = new TimeSpan();
                timeEnd = DateTime.Now;
                timeStart = timeEnd;
            }
            /// <summary>
            /// назначает канал передачи
            /// </summary>
            /// <param name="channel"></param>
            public void SetChannel(IChannel channel)
            {
                // The channel can be replaced only while the transceiver is stopped; otherwise a
                // message box is shown and nothing changes. A still-connected old channel is
                // closed first.
                if (state == TransceiverStates.Stop)
                {
                    if (this.channel != null)
                    {
                        if (this.channel.IsConnect)
                            this.channel.Close();
                    }
                    this.connectType = ConnectType.line_SerialTCP;
                    this.channel = channel;
                    // This assignment replaces any earlier reply handler on the new channel, so
                    // its replies go only to this transceiver's Receive. The state-change handler
                    // is added with += instead.
                    this.channel.OnMessageDeposite = Receive;
                    this.channel.OnChannelStateChange += new DelegateChannelStateChange(channel_OnChannelStateChange);
                    // копируем установки для транспорта
                    setting = new ChannelSetting();
                    // Copying field by field means later edits to channel.Setting do not affect a
                    // running transmission. channel.Setting must be set, or these reads throw.
                    setting.ChannelType = channel.Setting.ChannelType;
                    setting.EnableForse = channel.Setting.EnableForse;
                    setting.EnableRetry = channel.Setting.EnableRetry;
                    setting.MaxCountRetry = channel.Setting.MaxCountRetry;
                    setting.TimeOut = channel.Setting.TimeOut;
                    setting.TimeOutFind = channel.Setting.TimeOutFind;
                    setting.TimeWait = channel.Setting.TimeWait;
                    setting.WaitNewPackTimeOut = channel.Setting.WaitNewPackTimeOut;
                }
                else
                    System.Windows.Forms.MessageBox.Show("Нельзя поменять канал передачи данных при активной передачи данных" +
                        Environment.NewLine + "Завершите текущую передачу данных");
            }

            /// <summary>
            /// Called from the channel's thread when it connects or disconnects. Only a disconnect
            /// during a transmission matters here; it stops the transmission, which also clears the
            /// send queue.
            /// </summary>
            void channel_OnChannelStateChange(IChannel channel, ChannelStateArg arg)
            {
                if (!arg.isConnect)
                {
                    if (state == TransceiverStates.Work)
                    {
                        Stop();
                    }
                }
            }
            /// <summary>
            /// Запускает потможь обработки посылок
            /// Превращает очередь посылок на выходе в очередь ответов на входе.
            /// </summary>
            public void Start()
            {
                if (functionMessage != null)
                    functionMessage(null);
                try
                {
                    // Missing settings throw into the catch below, so Start only logs the error
                    // and the transceiver stays stopped.
                    if (setting == null)
                        throw new Exception("Незаданны установки для траспорта");
                    if (state != TransceiverStates.Stop)
                    {
                        //остановка предыдущего потока
                        Stop();
                    }
                    // The previous loop thread must end (it may be waiting on the send queue) before
                    // a new one is created, or it would see Work again and run beside it.
                    if (transmitterThread != null)
                        transmitterThread.Join();
                    transmitterThread = new Thread(DoWork);
                    transmitterThread.Name = "threadEvoTrans";
                    transmitterThread.Priority = ThreadPriority.Highest;
                    // Resets the per-run state. sendTime 0 makes the first pass see an expired
                    // timeout. answerGet true keeps CheckForNoAnswer from counting a miss for a
                    // packet that was never sent. countRetry 0 lets GetCurrentPacket fetch from
                    // the queue at once.
                    sendTime = 0;
                    answerGet = true;
                    countRetry = 0;
                    currentPacket = null;
                    // The state is set before the thread starts, so DoWork's loop condition is
                    // already true when the thread first runs.
                    state = TransceiverStates.Work;
                    timeStart = DateTime.Now;
                    timeEnd = DateTime.MinValue;
                    NetKernel.Log.Message(LogLevel.Info, "Запуск передачи данных...");
                    transmitterThread.Start();
                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(LogLevel.Error, "ProTransceiver.Start() error " + ex.Message);
                }
            }
            /// <summary>
            /// приемает данные от канала связи
            /// </summary>
            /// <param name="inbuf"></param>
            private void Receive(byte[] inbuf)
            {
                // Runs on the channel's receive thread for each framed reply. It holds the
                // transceiver lock, so it never overlaps a send or a timeout check in DoWork. It
                // fills the current packet, checks it with Cheak, and then either queues it or
                // counts a retry. A reply that arrives while no packet is current is dropped.
                lock (this)
                {
                    isReseiveWork = true;
                    try
                    {                        
                        lock (this)
                        {
                            byte[] datas = inbuf;
                            if (connectType == NetKernel.ConnectType.communicator_RS485 || connectType == ConnectType.communicator_radio)
                            {
                                // Communicator links deliver the escaped envelope, which is
                                // stripped before the packet sees the bytes.
                                datas = AnTransformReceiveData(inbuf);
                            }
                            if (datas != null && currentPacket != null)
                            {
                                answerGet = true;
                                // answerGet is set even for a wrong reply, so CheckForNoAnswer
                                // does not also count it as a missing answer; the retry for a
                                // wrong reply is counted below instead.
                                currentPacket.SetReceiveBytes(datas, 0, datas.Length);
                                currentPacket.Cheak();
                                if (currentPacket.Answer == null)
                                {
                                    Log.Message(LogLevel.Error, this + " Ответ пустой");
                                }
                                #region получаем красивую строку
                                
                                string answer = currentPacket.Answer;

                                if (NetKernel.Log.EnableChannelReceive)
                                {
                                    string s = null;
                                    // Builds the log text char by char and leaves out chars whose
                                    // byte is 0. With the single-byte encoding, index i is the
                                    // same position in answer and in datas.
                                    for (int i = 0; i < answer.Length; i++)
                                    {
                                        if (datas[i] != 0)
                                            s += answer[i];
                                    }
                                    Log.Message(NetKernel.LogLevel.Receiv,"\"" + s + "\" - " + currentPacket.Name + " Результат = " + ResultToString(currentPacket.Result));
                                }
                                #endregion

                                // A correct reply goes to ReceiveQueuePacks and resets the retry
                                // counter, so the next timeout fetches a new packet.
                                if (currentPacket.Result == StatesResult.Правильный)
                                {
                                    if (!ReceiveQueuePacks.Deposit(currentPacket))
                                        Log.Message(LogLevel.Error, "ProTransceiver.Receiving() ReceiveQueuePacks not deposit pack: " + currentPacket.Name);
                                    countRetry = 0;
                                }
                                else
                                {
                                    // With EnableRetry and MaxCountRetry 3, three wrong replies in
                                    // a row raise the counter to 1, 2 and 3. The third reaches the
                                    // limit, so the packet is queued with its error result and the
                                    // counter returns to 0.
                                    countRetry++;
                                    // Retries are counted per received reply. A wrong reply goes
                                    // to the receive queue only when retries are off or the
                                    // counter reaches MaxCountRetry (timeouts may have brought it
                                    // there already). Otherwise the same packet is sent again on
                                    // the next timeout.
                                    if (!setting.EnableRetry || countRetry >= setting.MaxCountRetry)
                                    {
                                        if (!ReceiveQueuePacks.Deposit(currentPacket))
                                            Log.Message(LogLevel.Error, "ProTransceiver.Receiving() ReceiveQueuePacks not deposit pack: " + currentPacket.Name);
                                        countRetry = 0;
                                    }
                                }
                                // With EnableForse the timeout counts as expired at once, so on
                                // its next pass the worker sends the next packet or the repeat
                                // instead of waiting out TimeOut.
                                if (setting.EnableForse)
                                {
                                    sendTime = 0;
                                }
                            }

                        }
                        
                    }

                    catch (Exception ex)
                    {
                        Log.Message(LogLevel.Error, "ProTransceiver.Receiving() error: " + ex.Message);
                    }
                    // The flag is cleared while the lock is still held, so the worker never sees
                    // it set after a call has finished.
                    isReseiveWork = false;
                    Monitor.PulseAll(this);
                }
            }
            /// <summary>
            /// преобразовывает полученные данные
            /// </summary>
            /// <param name="inbuffer"></param>
            /// <returns></returns>
            static byte[] AnTransformReceiveData(byte[] inbuffer)
            {
                // Strips the communicator envelope. Every byte 126, 1 or 0 is dropped wherever it
                // appears. 125 marks the next kept byte as escaped, and an escaped 94 or 93
                // becomes 126 or 125. The input 126, 1, 0, 0, 35, 125, 94, 13, 126 gives 35, 126,
                // 13. Payload bytes equal to 0 or 1 are removed along with the header. Null or
                // empty input gives null.
                List<byte> list = new List<byte>();

                try 
                {
                    if (inbuffer != null && inbuffer.Length>0)
                    {
                        int i = 0, l = inbuffer.Length;
                        bool escaped = false;
                        //126 - start1
                        //1 - start2
                        //0 - widNoResponse:144 / noWid:0
                        //0 - wid:0..255
                        //125 - exit
                        //94 - 126
                        //93 - 125
                        for (; i < l; i++)
                        {
                            if ((inbuffer[i] != 126)
                                && (inbuffer[i] != 1)
                                && (inbuffer[i] != 0)
                                )
                            {
                                if (inbuffer[i] != 125)
                                {
                                    byte b = inbuffer[i];
                                    if (escaped)
                                    {
                                        if (inbuffer[i] == 94)
                                            b = 126;
                                        if (inbuffer[i] == 93)
                                            b = 125;
                                    }
                                    list.Add(b);
                                    // The escape mark is cleared only by a kept byte, so a dropped
                                    // 0 or 1 between 125 and the byte after it leaves the mark in
                                    // force.
                                    escaped = false;

                                }
                                else
                                    escaped = true;


                            }
                        }
                        return list.ToArray();

                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {NetKernel.Log.Message(LogLevel.Error, "AnTransformReceiveData error "+ex.Message);
                    return null;
                }
            }

            /// <summary>
            /// Builds the RS485 communicator envelope: the header 126, 1, 0, 0, then the payload
            /// with each 126 written as 125, 94 and each 125 as 125, 93, then 126 and 13. The
            /// payload 35, 126, 13 becomes 126, 1, 0, 0, 35, 125, 94, 13, 126, 13. Null input gives
            /// null.
            /// </summary>
            static byte[] TransformSendData(byte[] inbuffer)
            {
                List<byte> list = new List<byte>();
                if (inbuffer != null)
                {
                    list.Add(126);//EvoStartByte
                    list.Add(1);//EvoStart2
                    list.Add(0);//widNoResponse:144 /noWid:0
                    list.Add(0);//wid:0
                    for (int i = 0; i < inbuffer.Length; i++)
                    {
                        if (inbuffer[i] == 126)
                        {
                            list.Add(125);
                            list.Add(94);
                        }
                        else
                            if (inbuffer[i] == 125)
                            {
                                list.Add(125);
                                list.Add(93);
                            }
                        // The two escape branches write the replacement pairs, and this test adds
                        // every other byte unchanged, so each payload byte is written exactly
                        // once.
                        if ((inbuffer[i] != 126) && (inbuffer[i] != 125))
                            list.Add(inbuffer[i]);                        
                    }
                    list.Add(126);//EvoStopByte
                    list.Add(13);//EvoStop2
                    return list.ToArray();
                }
                else
                    return null;
            }
            /// <summary>
            /// Uses the same escaping as TransformSendData, with the header 126, 1, 1, 1 and only
            /// 126 as the trailer: the payload 35 becomes 126, 1, 1, 1, 35, 126.
            /// </summary>
            static byte[] TransformSendDataRadio(byte[] inbuffer)
            {
                List<byte> list = new List<byte>();
                if (inbuffer != null)
                {
                    list.Add(126);//EvoStartByte
                    list.Add(1);//EvoStart2
                    list.Add(1);//widRadio
                    list.Add(1);//widRadio
                    for (int i = 0; i < inbuffer.Length; i++)
                    {
                        if (inbuffer[i] == 126)
                        {
                            list.Add(125);
                            list.Add(94);
                        }
                        else
                            if (inbuffer[i] == 125)
                            {
                                list.Add(125);
                                list.Add(93);
                            }
                        if ((inbuffer[i] != 126) && (inbuffer[i] != 125))
                        {
                            list.Add(inbuffer[i]);
                        }
                    }
                    list.Add(126);//EvoStopByte
                    return list.ToArray();
                }
                else
                    return null;
            }
            /// <summary>
            /// отправка посылки
            /// </summary>
            /// <param name="packet"></param>
            private void Send(Packet packet)
            {
                // Only a missing channel stops here. A channel still connecting skips the write
                // below and the timeout repeats the packet; one that closes stops the transmission
                // through its state change.
                if (channel == null && packet != null)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, this + " канал передачи закрыт, передача данных остановлена");
                    this.Stop();
                    return;
                }
                try
                {
                    // A packet without a Buffer, or a channel not yet connected, is skipped
                    // without an error. The timeout then treats the packet as unanswered.
                    if (channel.IsConnect && packet != null && packet.Buffer != null)
                    {
                        #region перевод строки в трансиверный вид
                        byte[] s = packet.Buffer;
                        // для трансивера преобразует строку в транспортный вид трансивера
                        if (connectType == ConnectType.communicator_RS485)
                        {
                            s = TransformSendData(packet.Buffer);
                        }
                        if (connectType == ConnectType.communicator_radio)
                            s = TransformSendDataRadio(packet.Buffer);
                        #endregion

                        channel.Write(s);
                        #region получаем красивую строку
                        if (NetKernel.Log.EnableChannelReceive)
                        {
                            string line = null;
                            // The log text leaves out chars whose byte is 0, such as those in the
                            // communicator header.
                            char[] chars = Packet.encoding.GetChars(s);
                            for (int i = 0; i < chars.Length; i++)
                            {
                                if (s[i] != 0)
                                    line += chars[i];
                            }
                            Log.Message(NetKernel.LogLevel.Send,"\"{0}\" - {1}", line, packet.Name);
                        }
                        #endregion

                    }

                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, "ProTransceiver.Send() error: " + ex.Message);
                }
            }
            /// <summary>
            /// новая функция проверки приема и отправки посылок
            /// </summary>
            /// <returns></returns>
            private double WaitNewPackTimeLeft()
            {
                // Returns WaitNewPackTimeOut minus the milliseconds since sendTime, computed as
                // ticks × 1000 / frequency. With 10,000,000 ticks per second, 20,000 ticks is 2
                // ms, so a WaitNewPackTimeOut of 1000 leaves 998. Once that time has passed, the
                // result is negative.
                long timeread;
                Performance.QueryPerformanceCounter(out timeread);

                double time = ((double)(timeread - sendTime) * 1000) / (double)frequency;
                return setting.WaitNewPackTimeOut - time;
            }
            /// <summary>
            /// если ли есть таймаут приема
            /// </summary>
            /// <returns></returns>
            private bool IsReceiveTimeout()
            {
                // True once at least TimeOut milliseconds have passed since sendTime: with TimeOut
                // 500, a reading of 499.9 ms gives false and 500 gives true. An exception, for
                // example from missing settings, is logged and counts as no timeout.
                bool result = false;
                try
                {
                    long timeread;
                    Performance.QueryPerformanceCounter(out timeread);

                    double elapsed = ((double)(timeread - sendTime) * 1000) / (double)frequency;
                    result = (elapsed >= setting.TimeOut);
                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, "ProTransceiver.IsReceiveTimeout() error: " + ex.Message);
                }
                return result;
            }
            /// <summary>
            /// надо ли принимать ответ
            /// </summary>
            /// <returns></returns>
            private bool IsNeedReceiveAnswer()
            {
                return (!answerGet && (currentPacket != null) && (countRetry < setting.MaxCountRetry)
                    && (currentPacket.isEnableAnswer));
            }
            private static void Wait(int millisecondsTimeout)
            {
                Thread.Sleep(millisecondsTimeout);
            }
            /// <summary>
            /// Проверяет на таймаут приема, если есть - запрашивает повторение последней посылки,
            /// если повторений нет - очищает посылку
            /// </summary>
            private void CheckForNoAnswer()
            {
                // Runs on each expired timeout, before any new fetch. With retries off, the
                // counter is forced to 0, so a missed reply queues the packet at once. With
                // retries on and MaxCountRetry 3, a packet that never answers is repeated as the
                // counter goes 1, 2 and 3 on the next three timeouts. At the fourth timeout it is
                // checked, giving Нет_ответа, then queued, and the counter is reset, so it is sent
                // four times in all.
                if (!setting.EnableRetry) countRetry = 0;
                if (currentPacket != null && currentPacket.isEnableAnswer)
                {
                    // When answerGet is true, Receive has already handled a reply, so nothing is
                    // counted here.
                    if (!answerGet)
                    {
                        if ((countRetry >= setting.MaxCountRetry) || !setting.EnableRetry)
                        {
                            countRetry = 0;
                            currentPacket.Cheak();
                            Log.Message(LogLevel.Receiv, currentPacket.Name + ": Результат = " + ResultToString(currentPacket.Result));
                            if(!ReceiveQueuePacks.Deposit(currentPacket))
                            {
                                Log.Message(LogLevel.Error,"ReceiveQueuePacks not deposit pack: " + currentPacket.Name);
                            }
                        }
                        else
                        {
                            countRetry++;
                            if (countRetry > 0)
                            {
                                Log.Message(LogLevel.Info, "Нет ответа, повтор команды \"" + currentPacket.Name + "\" Номер повтора = (" + countRetry + ")");
                            }
                        }
                    }
                }
                else
                {
                    // A packet that expects no reply, or no packet at all, resets the counter so
                    // that the next fetch happens. This method never places such packets in
                    // ReceiveQueuePacks.
                    countRetry = 0;
                }
            }
            /// <summary>
            /// получает новую посылку из очереди отправки
            /// </summary>
            /// <returns></returns>
            private bool GetCurrentPacket()
            {
                // A non-zero counter means the current packet is being repeated, so the queue is
                // left alone and the same packet is sent again.
                if (countRetry == 0)
                {
                    try
                    {
                        // sendTime is sampled just before the call, so WaitNewPackTimeLeft returns
                        // almost the full WaitNewPackTimeOut as the queue wait.
                        Performance.QueryPerformanceCounter(out sendTime);
                        // If no packet arrives within the remaining wait, transmission is stopped
                        // and the send queue cleared, so DoWork leaves its loop after this pass.
                        if (!SendQueuePacks.Fetch(out currentPacket, WaitNewPackTimeLeft()))
                        {
                            Log.Message(LogLevel.Info, "Очередь посылок пуста. Производится выключение передачи данных...");
                            Stop();
                        }
                        countRetry = 0;
                    }
                    catch (Exception ex)
                    {
                        // Any failure stops the transmission and drops the current packet, so
                        // nothing is sent in this pass.
                        Stop();
                        currentPacket = null;
                        Log.Message(LogLevel.Error, "ProTransceiver.DoWork() GetCurrentPacket Error: " + ex);
                    }
                }
                return currentPacket != null;
            }
            /// <summary>
            /// отправляет текущую посылку
            /// </summary>
            private void SendCurrentPacket()
            {
                // Sending is skipped when Stop has already run in this pass, for example after
                // GetCurrentPacket found the queue empty.
                if (state == TransceiverStates.Work)
                {
                    if (currentPacket != null)
                    {
                        // answerGet is cleared before writing, so a reply the channel delivers
                        // right after this pass releases the lock marks this send as answered.
                        answerGet = false;
                        // On a plain link, the channel's framing starts at the packet's reply
                        // symbol and ends at a carriage return. Communicator links always use 126
                        // and 13.
                        channel.StartByte = currentPacket.AnswerSymbol;
                        channel.StopByte = 13;
                        if (connectType == ConnectType.communicator_RS485 || connectType == ConnectType.communicator_radio)
                        {
                            channel.StartByte = 126;
                            channel.StopByte = 13;
                        }
                        Send(currentPacket);
                        // The reply of the previous send is cleared after writing. Receive cannot
                        // run in between, because DoWork holds the lock during this call.
                        currentPacket.ClearReceive();
                        // sendTime is taken after the write, so TimeOut is measured from the
                        // moment the bytes were handed to the channel.
                        Performance.QueryPerformanceCounter(out sendTime);
                    }
                    else
                    {
                        Log.Message(LogLevel.Info, "Очередь посылок пуста. Производится выключение передачи данных...");
                        Stop();
                    }

                }
            }
            /// <summary>
            /// Метод, запускающийся в отдельном потоке и реалзующий функции по отправке посылок.
            /// Если прием не ведется и истек таймаут приема - проверяем на отсутствие ответа,
            /// берем следующую посылку и отправляем ее
            /// </summary>
            private void DoWork()
            {
                try
                {
                    // The loop ends when Stop sets the state. That can happen on this thread, when
                    // the queue is empty or the channel is missing, or on another, when the
                    // channel disconnects or a caller stops the transmission.
                    while (state == TransceiverStates.Work)
                    {
                        // The next packet is sent only after the receive timeout for the current
                        // one has passed and no reply is being processed; Receive takes the same
                        // lock, so a reply waits until the packet is sent. Each loop pass then
                        // sleeps 1 ms.
                        lock (this)
                        if (!isReseiveWork)
                            if (IsReceiveTimeout())
                            {
                                CheckForNoAnswer();
                                if (GetCurrentPacket())
                                    SendCurrentPacket();
                            }
                        Wait(1);

                    }
                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, "ProTransceiver.DoWork() error: " + ex.Message);
                }
                NetKernel.Log.Message(LogLevel.Info, "Передача данных завершена");
            }

            /// <summary>
            /// остановка передачи данных
            /// </summary>
            public void Stop()
            {
                // Acts only while a transmission runs, so repeated calls change nothing. It
                // records the end time for TimeWork and clears the shared send queue, discarding
                // packets not yet sent. The worker thread ends at its next loop check. Stop does
                // not wait for it, so Start joins it before creating a new one.
                if (state == TransceiverStates.Work)
                {
                    state = TransceiverStates.Stop;
                    timeEnd = DateTime.Now;
                    NetKernel.SendQueuePacks.Clear();
                    Thread.Sleep(10);
                    NetKernel.Log.Message(LogLevel.Info, "Передача данных остановлена");
                }
            }
        }
               
        /// <summary>
        /// реализация интерфейса Logger на событиях
        /// </summary>
        public sealed class StdLogger : Logger
        {
            /// <summary>
            /// Takes the oldest message from the display queue through its Fetch, or returns null
            /// when Fetch reports none. Every message accepted by Message is placed there.
            /// </summary>
            public LogMes GetMessage
            {
                get
                {
                    LogMes s = null;
                    if (queueMessaging.Fetch(out s))
                    {
                        return s;
                    } 
                    return null;
                }
            }
            /// <summary>
            /// Timestamp pattern for each log line and for the file's start and close lines; it
            /// includes milliseconds.
            /// </summary>
            const string dateFormat = "yyyy.MM.dd HH:mm:ss:fff";
            const string dateFormatFile = "yyyy.MM.dd_HH.mm.ss";
            /// <summary>
            /// Level labels written into each LogMes. The first five are ten characters wide, so
            /// those levels line up in the file.
            /// </summary>
            const string c_debug = "ОТЛАДКА   ";
            const string c_error = "ОШИБКА    ";
            const string c_infor = "ИНФОРМАЦИЯ";
            const string c_Send = "ОТПРАВЛЕНО";
            const string c_Receiv = "ПОЛУЧЕНО  ";
            const string c_Trans = "ПЕРЕДАЧА";
            const string c_ChannelReceive= "ChannelReceive";

            /// <summary>
            /// событие нового лог-сообщения
            /// </summary>
            public event DelegateMessageLog OnMessage;
            /// <summary>
            /// включить или выключить запись лога в файл на диск
            /// </summary>
            public bool EnableSaveToFile
            {
                get { return enableLogSaveToFile; }
                set { enableLogSaveToFile = value; }
            }
            /// <summary>
            /// Master switch. When it is false, Message drops everything and StartSave does not
            /// start the file thread.
            /// </summary>
            bool enableLog=true;
            /// <summary>
            /// разрешить запись лога в файл
            /// </summary>
            bool enableLogSaveToFile = true;            
            /// <summary>
            /// разрешить вывод действий приема\передачи
            /// </summary>
            bool enablePortReceive;
            /// <summary>
            /// The channels read this before they build hex or text dumps of raw port traffic;
            /// Message itself does not check it.
            /// </summary>
            public bool EnablePortReceive
            {
                get { return enablePortReceive; }
                set { enablePortReceive = value; }
            }
            /// <summary>
            /// разрешить вывод лога
            /// </summary>
            public bool Enable
            {
                get { return enableLog; }
                set { enableLog = value; }
            }
            string programVersion;
            public string ProgramVersion
            {
                get
                {
                    return programVersion;
                }
                set
                {
                    programVersion = value;
                }
            }
            /// <summary>
            /// When false, Message drops the Send and Receiv levels, and the transceiver skips
            /// building its packet dump text.
            /// </summary>
            bool enableChannelReceive=true;
            public bool EnableChannelReceive
            {
                get { return enableChannelReceive; }
                set { enableChannelReceive = value; }
            }
            /// <summary>
            /// Every message goes into two queues: queueMessaging for readers of GetMessage and
            /// saveMessaging for the file thread. Taking a message from one does not remove it from
            /// the other.
            /// </summary>
            QueueExt<LogMes> queueMessaging = new QueueExt<LogMes>();
            QueueExt<LogMes> saveMessaging = new QueueExt<LogMes>();
            QueueExt<LogMes> errorMessaging = new QueueExt<LogMes>();
            public QueueExt<LogMes> ErrorMessaging
            {
                get { return errorMessaging; }
                set { errorMessaging = value; }
            }
            public StdLogger()
            {
            }
            /// <summary>
            /// посылка лог-сообщения
            /// </summary>
            /// <param name="logLevel"></param>
            /// <param name="mes"></param>
            public void Message(LogLevel logLevel, string mes)
            {
                // Builds one LogMes and shares that same object with both queues and with the
                // OnMessage handlers, which run on the caller's thread.
                if (enableLog)
                {
                    if (logLevel == LogLevel.Receiv || logLevel == LogLevel.Send)
                        if (!enableChannelReceive) return;
                    LogMes o = new LogMes(logLevel, mes);
                    queueMessaging.Deposit(o);
                    saveMessaging.Deposit(o);
                    if (OnMessage != null) OnMessage(o);
                }
            }
            /// <summary>
            /// посылка лог-сообщения
            /// </summary>
            /// <param name="logLevel"></param>
            /// <param name="mes"></param>
            /// <param name="p"></param>
            public void Message(LogLevel logLevel, string mes, params object[] p)
            {
                if (enableLog)
                {
                    if (logLevel == LogLevel.Receiv || logLevel == LogLevel.Send)
                        if (!enableChannelReceive) return;
                    // Formatting happens only after the level filter, so dropped messages cost no
                    // string.Format. A format string whose placeholders exceed p throws
                    // FormatException to the caller.
                    string s = string.Format(mes, p);
                    LogMes o = new LogMes(logLevel, s);
                    queueMessaging.Deposit(o);
                    saveMessaging.Deposit(o);
                    if (OnMessage != null) OnMessage(o);
                }
            }
            /// <summary>
            /// очищает очередь сообщений
            /// </summary>
            public  void Clear()
            {                
                // Empties only the display queue; messages still waiting for the file are kept.
                queueMessaging.Clear();
            }

            public int Count
            {
                get { return queueMessaging.Count; }
            }
            private void Write(IAsyncResult asyncResult)
            {
            }
            string fileName;
            /// <summary>
            /// включает запись лога в файл
            /// </summary>
            public void StartSave()
            {
                // Starts file logging. The Logs folder under the application directory is created
                // if needed, the log file is overwritten with a start line carrying
                // ProgramVersion, and only if all of that succeeds is the writer thread started. A
                // failure is swallowed and no thread starts, so messages then stay in the save
                // queue.
                if (enableLog && enableLogSaveToFile)
                {
                    bool created = false;
                    try
                    {
                        if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Logs"))
                        {
                            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Logs");
                        }

                        fileName = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\ArtSchetchik.log";

                        using (StreamWriter sw = new StreamWriter(fileName, false))
                        {
                            if (sw != null)
                            {
                                string s = DateTime.Now.ToString(dateFormat)
                                    + ": Start program: version = " + programVersion;
                                sw.WriteLine(s);
                            }
                        }
                        created = true;
                    }
                    catch 
                    {
                        created = false;
                    }
                    if (created)
                    {
                        Thread t = new System.Threading.Thread(ActivityThread);
                        t.Name = "threadSaveLog";
                        workSave = true;
                        t.Start();
                    }
                }

            }
            bool workSave;

            public int lastIndexPrint;
            /// <summary>
            /// запись лога из очереди в файл
            /// </summary>
            private void DoSaveLog()
            {
                // Opens the file for append, writes out the save queue line by line as "time:
                // level: message" with a short sleep after each line, and closes the file again,
                // so it is closed between passes. When workSave is false, the close line follows
                // the written messages. Errors are swallowed; a message already taken from the
                // queue when an error occurs is lost.
                try
                {
                    using (StreamWriter sw = new StreamWriter(fileName, true))
                    {
                        while (saveMessaging.Count > 0)
                        {
                            LogMes o = null;
                            if (!saveMessaging.Fetch(out o)) o = null;
                            if (o != null)
                            {
                                string s = o.time + ": " + o.level + ": " + o.message;
                                sw.WriteLine(s);
                            }
                            Thread.Sleep(1);
                        }                        
                        if (!workSave)
                            sw.WriteLine(DateTime.Now.ToString(dateFormat)+": Programm close");
                    }
                }
                catch 
                {
                }
            }
            /// <summary>
            /// Flushes the save queue about every 20 ms while workSave is set. The elapsed-time
            /// test passes on every pass unless the clock moves back, so every pass writes. After
            /// Close clears workSave, a last flush writes the remaining messages and the close
            /// line, and then the save queue is disposed.
            /// </summary>
            private void ActivityThread()
            {
                //Производим старт таймера на запись лога
                DateTime timewriten = DateTime.UtcNow;
                while (workSave)
                {
                    #region Get credit of time for now ticks
                    //Get current ticks
                    DateTime timeNow = DateTime.UtcNow;
                    //Produce calculus difference time of ticks
                    TimeSpan sinceWritten = timeNow - timewriten;

                    if (sinceWritten.TotalSeconds >= 0)
                    {
                        timewriten = timeNow;
                        //запись лога из очереди в файл
                        DoSaveLog();
                    }
                    #endregion
                    Thread.Sleep(20);
                }
                //запись лога из очереди в файл
                DoSaveLog();
                saveMessaging.Dispose();
            }
            /// <summary>
            /// выключает запись лога в файл
            /// </summary>
            public void Close()
            {
                // Stops the writer thread after its final flush and disposes the display queue;
                // the writer thread disposes the save queue itself. If StartSave never started the
                // thread, no close line is written.
                workSave = false;
                queueMessaging.Dispose();
            }

            /// <summary>
            /// класс лог-сообщения использующийся системой ведения логов
            /// </summary>
            public class LogMes
            {
                /// <summary>
                /// время лог-сообщения
                /// </summary>
                public string time;
                /// <summary>
                /// уровень лог-сообщения
                /// </summary>
                public string level;
                /// <summary>
                /// текст лог-сообщения
                /// </summary>
                public string message;
                /// <summary>
                /// Local time taken at construction; time holds the same moment as text in
                /// dateFormat.
                /// </summary>
                public DateTime timeDate;
                public LogLevel logLevel;
                /// <summary>
                /// A value outside the listed cases leaves level null.
                /// </summary>
                public LogMes(LogLevel LogLevel, string Mes)
                {
                    this.logLevel = LogLevel;
                    this.message = Mes;
                    timeDate = System.DateTime.Now;

                    time = timeDate.ToString(dateFormat);
                    switch (logLevel)
                    {
                        case LogLevel.Debug:
                            {
                                level = c_debug;
                                break;
                            }
                        case LogLevel.Error:
                            {
                                level = c_error;
                                break;
                            }
                        case LogLevel.Info:
                            {
                                level = c_infor;
                                break;
                            }
                        case LogLevel.Send:
                            {
                                level = c_Send;
                                break;
                            }
                        case LogLevel.Receiv:
                            {
                                level = c_Receiv;
                                break;
                            }
                        case LogLevel.Trans:
                            {
                                level = c_Trans;
                                break;
                            }
                        case LogLevel.ChannelReceive:
                            {
                                level = c_ChannelReceive;
                                break;
                            }
                        case LogLevel.modem:
                            {
                                level = "модем";
                                break;
                            }

                    }
                }
            }
        }
        public delegate void Procedure();
        /// <summary>
        /// создает новый логгер для записи и печати сообщений
        /// </summary>
        /// <returns></returns>
        public static Logger NewLogger()
        {
            // The static Log field is initialized through this, so the whole program shares one
            // StdLogger.
            return new StdLogger();
        }
        /// <summary>
        /// выводит сообщение об ошибке в окне
        /// </summary>
        /// <param name="mes"></param>
        public static void ViewErrorMessage(string mes)
        {
            // Shows a modal box on the calling thread and blocks that thread until the box is
            // dismissed.
            MessageBox.Show(mes, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// интерфейс по работе с журналом сообщений системы ведения логов
        /// </summary>
        public interface Logger
        {
            /// <summary>
            /// StdLogger is the implementation that NewLogger creates; every component writes
            /// through NetKernel.Log using these two Message overloads.
            /// </summary>
            void Message(LogLevel logLevel, string s);
            void Message(LogLevel logLevel, string mes, params object[] p);
            bool EnablePortReceive { get; set; }
            bool EnableChannelReceive { get; set; }
            bool Enable { get; set; }
            bool EnableSaveToFile { get; set; }
            int Count { get; }
            void Clear();
            void Close();
            void StartSave();
            string ProgramVersion { get; set; }
            StdLogger.LogMes GetMessage { get; }
            QueueExt<StdLogger.LogMes> ErrorMessaging { get; }
        }



        /// <summary>
        /// Joins the values with single spaces: {1, 2, 3} gives "1 2 3". Null or empty input gives
        /// null, not an empty string.
        /// </summary>
        public static string ArrayToString(byte[] b)
        {
            string s = null;
            if (b != null && b.Length>0)
            {
                s = b[0].ToString();
                for (int i = 1; i < b.Length; i++)
                {
                    s = s + " " + b[i];
                }
            }
            return s;
        }
        /// <summary>
        /// Joins strings the same way. A null element becomes empty text between the spaces: {"a",
        /// null, "b"} gives "a  b".
        /// </summary>
        public static string ArrayToString(string[] b)
        {
            string s = null;
            if (b != null && b.Length> 0)
            {
                s = b[0];
                for (int i = 1; i < b.Length; i++)
                {
                    s = s + " " + b[i];
                }
            }
            return s;
        }
        /// <summary>
        /// Joins integers the same way; null or empty input gives null.
        /// </summary>
        public static string ArrayToString(int[] b)
        {
            string s = null;
            if (b != null && b.Length > 0)
            {
                s = b[0].ToString();
                for (int i = 1; i < b.Length; i++)
                {
                    s = s + " " + b[i];
                }
            }
            return s;
        }
        /// <summary>
        /// Serial port implementation of IChannel. Bytes arrive on the port's DataReceived thread.
        /// They go either to the modem scanners or to the counter scanner, which is set to 126 and
        /// 13, and that scanner's completed buffers go to OnMessageDeposite. Open and Close raise
        /// OnChannelStateChange. Close drops the SerialPort object, so the next Open builds a new
        /// one from the stored name and rate.
        /// </summary>
        public class SerialPortChannel : IChannel
        {
            /// <summary>
            /// первый старотой байт для данных
            /// </summary>
            byte startByte = 0x7E;//126
            /// <summary>
            /// окончательный байт для данных
            /// </summary>
            byte stopByte = 0x0D;//13

            /// <summary>
            /// Per-channel transceiver settings. EvoTransceiver.SetChannel copies them and needs
            /// them to be set.
            /// </summary>
            ChannelSetting setting;
            public ChannelSetting Setting
            {
                get { return setting; }
                set { setting = value; }
            }
            /// <summary>
            /// получить список портов
            /// </summary>
            public static string[] PortsName
            {
                // Names the system reports at the moment of the call; ports can appear or
                // disappear afterwards.
                get { return SerialPort.GetPortNames(); }
            }
            private ChannelType channelType;
            public ChannelType ChannelType
            {
                get { return channelType; }
                set { channelType = value; }
            }
            Scaner scaner = new Scaner();

            /// <summary>
            /// Counter frequency, read on Open for the 50 ms step of the polling loop.
            /// </summary>
            long frequency;
            /// <summary>
            /// Set while Read runs; Close waits 10 ms when it is set before closing the port.
            /// </summary>
            bool isReading;
            /// <summary>
            /// Number of bytes fetched by the last Read, exposed as BytesToRead.
            /// </summary>
            int length;
            /// <summary>
            /// The channel's own open flag. Open sets it from SerialPort.IsOpen, and Close clears
            /// it first, so the receive handler stops using the port.
            /// </summary>
            bool isConnect;
            private SerialPort serialport;
            /// <summary>
            /// прямое обращение к порту
            /// </summary>
            public SerialPort Serialport
            {
                get { return serialport; }
                set
                {
                    // Assigning a port applies the stored DTR, RTS, parity and encoding and copies
                    // the port's name and rate into this channel. isConnect is not updated, so
                    // IsConnect keeps its previous value.
                    serialport = value;
                    SetPortProperty();
                }
            }
            private string name = "Serial port";
            string properties;
            /// <summary>
            /// Свойства строки вида
            /// "тип канала;имя порта;скорость"
            /// </summary>
            public string Properties
            {
                get
                {
                    // Text form "ToString();port name;baud rate", saved in the configuration. The
                    // setter takes the same form.
                    GetProperty(out properties);
                    return properties;
                }
                set
                {
                    properties = value;
                    SetProperty(properties);
                }
            }
            /// <summary>
            /// Соединение с портом
            /// </summary>
            public bool IsConnect
            {
                get { return isConnect; }
            }
            public int BytesToRead
            {
                get { return length; }
            }
            /// <summary>
            /// Возвращает имя порта
            /// </summary>
            public string Name
            {
                get { return name; }
            }
            public byte StartByte
            {
                get { return startByte; }
                set { startByte = value; }
            }
            public byte StopByte
            {
                get { return stopByte; }
                set { stopByte = value; }
            }
            public int TimeOutWrite
            {
                get { return timeOutWrite; }
                set { timeOutWrite = value; }
            }

            byte[] receiveBuffer = new byte[1024];
            int receiveBufferCount;
            int receiveBufferOffset;

            string portName;
            int baudRate;
            /// <summary>
            /// Both start true. SetPortProperty applies them to the port, and Close sets them back
            /// to true.
            /// </summary>
            bool dtr = true;
            bool rts = true;
            int timeOutWrite;
            /// <summary>
            /// scanerCounter handles device replies and scanerModem collects modem lines.
            /// IsModemCommand decides which one gets the bytes.
            /// </summary>
            ProScaner scanerCounter;
            ProScaner scanerModem;
            
            
            public event DelegateChannelStateChange OnChannelStateChange;

            public DelegateMessageStringInt OnModemStatus { get; set; }

            public DelegateMessageBytes OnMessageDeposite { get; set; }

            /// <summary>
            /// Modem lines are framed from 'A' to carriage return and device frames from 126 to 13;
            /// both scanners are created with 512.
            /// </summary>
            private void InitScan()
            {
                scanerModem = new ProScaner(512);
                scanerModem.StartByte = (byte)'A';
                scanerModem.StopByte = (byte)'\r';
                scanerModemCommandsAnswer = new ModemScan();

                scanerCounter = new ProScaner(512);
                scanerCounter.StartByte = 126;
                scanerCounter.StopByte = 13;

            }

            /// <summary>
            /// portName is always null at this point, so a new channel defaults to a closed COM1
            /// port at 9600 baud.
            /// </summary>
            public SerialPortChannel()
            {
                InitScan();
                if (portName == null)
                {
                    portName = "COM1";
                    baudRate = 9600;
                }
                serialport = new SerialPort(portName, baudRate);
                isConnect = serialport.IsOpen;
                SetPortProperty();
            }

            /// <summary>
            /// Wraps an existing port. SetPortProperty overwrites its DTR, RTS, parity and encoding
            /// with this channel's values, and isConnect follows whether the port is already open.
            /// Receiving starts only when Open is called.
            /// </summary>
            public SerialPortChannel(SerialPort Serialport)
            {
                InitScan();
                serialport = Serialport;
                SetPortProperty();
                isConnect = serialport.IsOpen;
            }

            /// <summary>
            /// Creates a closed port with no parity, 8 data bits and one stop bit. If SerialPort
            /// rejects an argument, the error is logged and serialport stays null.
            /// </summary>
            public SerialPortChannel(string portName, int baudRate)
            {
                InitScan();
                try
                {
                    serialport = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                    isConnect = serialport.IsOpen;
                    SetPortProperty();
                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.Create() error:" + ex.Message);
                }

            }

            /// <summary>
            /// Builds a port from the stored name and rate; Open uses it after Close has dropped
            /// the previous port.
            /// </summary>
            private SerialPort NewPort()
            {
                return new SerialPort(portName, baudRate);
            }
            public string PortName
            {
                get
                {
                    return portName;
                }
                set
                {
                    // SerialPort refuses a name change while the port is open, so an open port is
                    // closed first. isConnect is not cleared here, and Open must be called to
                    // reconnect.
                    portName = value;
                    this.name = portName + ":" + baudRate;                    
                    try
                    {
                        if (serialport != null)
                        {
                            if (serialport.IsOpen)
                                serialport.Close();
                            serialport.PortName = portName;                            
                        }
                    }
                    catch (Exception ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.PortName() set error: " + ex.Message);
                    }
                }
            }
            public int BaudRate
            {
                get
                {
                    return baudRate;
                }
                set
                {
                    // An open port is also closed before the rate is applied, so a rate change
                    // needs a new Open.
                    baudRate = value;
                    name = portName + ":" + baudRate;
                    try
                    {
                        if (serialport != null)
                        {
                            if (serialport.IsOpen)
                                serialport.Close();
                            serialport.BaudRate = baudRate;
                        }
                    }
                    catch (Exception ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.BaudRate() set error: " + ex.Message);
                    }
                }
            }
            /// <summary>
            /// получить или установить DTR
            /// </summary>
            public bool Dtr
            {
                get { return dtr; }
                set
                {
                    // The value is stored and applied to the port at once when one exists; a port
                    // created later gets it through SetPortProperty.
                    dtr = value;
                    if (serialport != null)
                    {
                        serialport.DtrEnable = value;
                    }
                }
            }

            /// <summary>
            /// получить или установить RTR
            /// </summary>
            public bool Rts
            {
                get { return rts; }
                set
                {
                    rts = value;
                    if (serialport != null)
                    {
                        serialport.RtsEnable = value;
                    }
                }
            }

            /// <summary>
            /// установить свойсва порта
            /// </summary>
            private void SetPortProperty()
            {
                // Pushes this channel's line settings onto the port, then reads the port's name
                // and rate back, so portName, baudRate and name describe the port actually in use.
                // A failure is logged, and the settings after the failing one are not applied.
                try
                {
                    if (serialport != null)
                    {
                        serialport.DtrEnable = dtr;
                        serialport.RtsEnable = rts;
                        serialport.Parity = Parity.None;
                        serialport.Encoding = encoding;                        
                        portName = serialport.PortName;
                        baudRate = serialport.BaudRate;
                        name = portName + ":" + baudRate;
                    }
                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.SetPortProperty() error: " + ex.Message);
                }
            }
            /// <summary>
            /// получить свойства
            /// </summary>
            private void GetProperty(out string s)
            {
                // No ToString override is shown, so this is the default type-name text, the same
                // value SetProperty compares against.
                s = "" + this + ";" + portName + ";" + baudRate;
            }
            /// <summary>
            /// установить свойства
            /// </summary>
            private void SetProperty(string s)
            {
                // Applies a name and rate only when the first part equals this channel's
                // ToString() and there are exactly three parts: that text followed by
                // ";COM3;19200" gives port COM3 at 19200 baud and the name "COM3:19200". A rate
                // that does not parse becomes 0, which SerialPort.BaudRate rejects; the error is
                // logged. Text that does not match still reapplies the current name and rate to
                // the port.
                if (s != null)
                {
                    try
                    {
                        string[] ss = s.Split(';');
                        if (ss != null)
                        {
                            if (ss[0] == this.ToString() && ss.Length == 3)
                            {
                                portName = ss[1];
                                int.TryParse(ss[2], out baudRate);
                            }
                            name = portName + ":" + baudRate;
                            if (serialport == null)
                            {
                                serialport = new SerialPort(portName, baudRate);
                            }
                            else
                            {
                                serialport.PortName = portName;
                                serialport.BaudRate = baudRate;
                            }
                            SetPortProperty();

                        }
                    }
                    catch (Exception ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.SetProperty() error: " + ex.Message);
                    }
                }
            }
            /// <summary>
            /// открыть порт
            /// </summary>
            public bool Open()
            {
                string mesError = null;
                // Reopens from scratch. A connected port is closed first, and a dropped port is
                // rebuilt from the stored name and rate. Then the port is opened, the receive
                // handler attached, and OnChannelStateChange raised with the outcome. If
                // SerialPort.Open throws, for a busy or missing port, the error is only logged,
                // isConnect becomes false and no event is raised. Returns whether the port is
                // open.
                Performance.QueryPerformanceFrequency(out frequency);
                try
                {
                    if (isConnect)
                    {
                        this.isConnect = false;
                        serialport.Close();
                        NetKernel.Log.Message(NetKernel.LogLevel.Info, portName + ": закрыт");
                    }
                    name = portName + ":" + baudRate;
                    if (serialport == null)
                    {
                        serialport = NewPort();
                        SetPortProperty();
                    }
                    serialport.Open();
                    isConnect = serialport.IsOpen;
                    if (isConnect)
                    {
                        mesError = "открыт";
                        NetKernel.Log.Message(NetKernel.LogLevel.Info, portName + ": " + mesError);
                        // Receiving is started only after a successful open.
                        StartReceive();

                    }
                    else
                    {
                        mesError = "закрыт";
                        NetKernel.Log.Message(NetKernel.LogLevel.Info, portName + ": " + mesError);

                    }
                    if (OnChannelStateChange != null)
                    {
                        ChannelStateArg arg = new ChannelStateArg();
                        arg.isConnect = isConnect;
                        arg.message = mesError;
                        OnChannelStateChange(this, arg);
                    }
                }
                catch (Exception ex)
                {
                    mesError = ex.Message;
                    isConnect = false;                    
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.Open() error " + mesError);
                }
                return isConnect;
            }
            /// <summary>
            /// закрыть и освободить порт
            /// </summary>
            public void Close()
            {

                // Does nothing when not connected. Otherwise isConnect is cleared first so the
                // DataReceived handler ignores further data. Then pending input and output are
                // discarded, the port is closed and dropped, and the closed state is reported.
                try
                {
                    if (isConnect)
                    {
                        isConnect = false;
                        rts = true;
                        dtr = true;
                        // A Read in progress gets about 10 ms to finish before the port is closed.
                        if (isReading)
                            System.Threading.Thread.Sleep(10);
                        if (serialport != null)
                        {
                            if (serialport.IsOpen)
                            {
                                serialport.DiscardInBuffer();
                                serialport.DiscardOutBuffer();                                
                                serialport.Close();
                            }
                        }
                        NetKernel.Log.Message(NetKernel.LogLevel.Info, portName + ": закрыт");

                        serialport = null;
                        if (OnChannelStateChange != null)
                        {
                            ChannelStateArg arg = new ChannelStateArg();
                            arg.isConnect = false;
                            arg.message = "Закрыт";
                            OnChannelStateChange(this, arg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.Close() error" + ex.Message);
                }

            }
            /// <summary>
            /// передать данные в канал
            /// 1. отправляет данные в порт
            /// </summary>
            /// <param name="buff">данные для передачи</param>
            public void Write(byte[] buff)
            {
                try
                {
                    // Writes only while both the channel and the port report open, and only
                    // non-empty buffers; other calls are ignored without an error.
                    // SerialPort.Write blocks until the bytes are handed on or its WriteTimeout
                    // passes, and a timeout is logged like any other failure.
                    if (isConnect && serialport.IsOpen)
                    {
                        if (buff != null && buff.Length > 0)
                        {
                            serialport.Write(buff, 0, buff.Length);
                            #region получаем красивую строку
                            if (NetKernel.Log.EnablePortReceive)
                            {
                                // The log text leaves out chars whose byte is 0.
                                char[] chars = Packet.encoding.GetChars(buff);

                                string line = null;
                                for (int i = 0; i < chars.Length; i++)
                                {
                                    if (buff[i] != 0)
                                        line += chars[i];
                                }
                                Log.Message(NetKernel.LogLevel.Send, "{0}", line);
                            }
                            #endregion
                        }

                    }
                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.Writer() error: " + ex.Message);
                }
            }
            /// <summary>
            /// запускает процесс чтения данных из порта
            /// </summary>
            private void StartReceive()
            {
                if (isConnect)
                {
                    Log.Message(LogLevel.Debug, name + ". Get port ReceivedBytesThreshold = " + serialport.ReceivedBytesThreshold);
                    // A threshold of 1 raises DataReceived as soon as any byte arrives, so the
                    // handler sees replies in small pieces and passes each piece to a scanner.
                    serialport.ReceivedBytesThreshold = 1;
                    Log.Message(LogLevel.Debug, name + ". Set port ReceivedBytesThreshold = " + serialport.ReceivedBytesThreshold);
                    serialport.DataReceived += new SerialDataReceivedEventHandler(serialport_DataReceived);
                    NetKernel.Log.Message(LogLevel.Info, name + ". Запущен процесс чтения данных");
                }
            }

             /// <summary>
             /// Runs on a SerialPort worker thread. It reads everything available, optionally logs
             /// it as hex, and hands it to the modem scanners when IsModemCommand is set or to the
             /// counter scanner otherwise. A completed counter buffer goes to OnMessageDeposite,
             /// which calls EvoTransceiver.Receive on this same thread once the transceiver owns
             /// the channel. Events of type Eof are ignored.
             /// </summary>
             void serialport_DataReceived(object sender, SerialDataReceivedEventArgs e)
            {
                if (isConnect && serialport.IsOpen)
                {
                    if (e.EventType == SerialData.Chars)
                    {

                        int k = serialport.BytesToRead;
                        if (k > 0)
                        {
                            byte[] received = new byte[k];
                            int l = serialport.Read(received, 0, k);

                            #region формируем строку для вывода
                            if (NetKernel.Log.EnablePortReceive && received != null)
                            {
                                string hex = null;
                                for (int i = 0; i < l; i++)
                                {
                                    hex += received[i].ToString("X2") + " ";
                                }

                                Log.Message(NetKernel.LogLevel.Receiv, "'{0}'", hex);
                            }
                            #endregion

                            byte[] buffer = null;
                            if (IsModemCommand)
                            {
                                scanerModemCommandsAnswer.Scan(received, OnModemStatus);                                

                                if (scanerModem.Scan(received, out buffer))
                                {
                                    // A modem line is decoded with the shared code page and
                                    // reported with the index -1.
                                    string s = encoding.GetString(buffer);
                                    if (OnModemStatus != null)
                                        OnModemStatus(s, -1);
                                }
                            }
                            else
                            {
                                if (scanerCounter.Scan(received, out buffer))
                                {
                                    if (OnMessageDeposite!=null)
                                        OnMessageDeposite(buffer);
                                }
                            }



                        }
                    }
                }
            }
            /// <summary>
            /// переключалка, переключающая использование сканера для модемов и для счетчиков
            /// </summary>
            public bool IsModemCommand
            {
                // Checked on every receive event; switching it in the middle of a reply sends the
                // rest of the bytes to the other scanner.
                get;
                set;
            }
            /// <summary>
            /// старый вариант, неактуальный, оставлен на всякий случай
            /// </summary>
            private void DoReceive()
            {

                // Polling form of the receive path. Every 50 ms by the performance counter, it
                // reads the available bytes and routes them the same way as the event handler,
                // until isConnect is cleared.
                while (isConnect)
                {
                    byte[] buff = null;
                    try
                    {
                        if (isConnect && serialport.IsOpen)
                        {

                            long timeCount;
                            Performance.QueryPerformanceCounter(out timeCount);

                            double countTime = ((double)(timeCount - timeread) * 1000) / (double)frequency;
                            // timeread starts at 0, so the first check passes at once; afterwards
                            // it is reset each time a 50 ms step has elapsed.
                            if (countTime >= 50)
                            {
                                int k = serialport.BytesToRead;
                                if (k > 0)
                                {
                                    buff = new byte[k];
                                    int l = serialport.Read(buff, 0, k);

                                    #region формируем строку для вывода
                                    if (NetKernel.Log.EnablePortReceive && buff != null)
                                    {
                                        string hex = null;
                                        for (int i = 0; i < l; i++)
                                        {
                                            hex += buff[i].ToString("X2") + " ";
                                        }

                                        Log.Message(NetKernel.LogLevel.Receiv, "'{0}'", hex);
                                    }
                                    #endregion

                                    byte[] buffer = null;
                                    if (IsModemCommand)
                                    {
                                        scanerModemCommandsAnswer.Scan(buff, OnModemStatus);                                        
                                        if (scanerModem.Scan(buff, out buffer))
                                        {
                                            string s = encoding.GetString(buffer);                                            
                                            if (OnModemStatus != null)
                                                OnModemStatus(s,-1);
                                        }
                                    }
                                    else
                                    {
                                        if (scanerCounter.Scan(buff, out buffer))
                                        {
                                            if (OnMessageDeposite != null)
                                                OnMessageDeposite(buffer);
                                        }
                                    }
                                }
                                Performance.QueryPerformanceCounter(out timeread);                                
                            }

                            System.Threading.Thread.Sleep(1);
                        }
                    }
                    catch (Exception ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Error, "Serial port error: " + ex.Message);
                    }
                }
                NetKernel.Log.Message(LogLevel.Info, name + ". Процесс чтения остановлен");
            }

            long timeread;

            public double Timework
            {
                get { return timework; }
                set { timework = value; }
            }
            private double timework;

            ModemScan scanerModemCommandsAnswer;
            
            /// <summary>
            /// получить данные из порта
            /// </summary>
            /// <param name="buff"></param>
            public void Read(out byte[] buff)
            {
                // Reads whatever is buffered without waiting; buff stays null when nothing is
                // available or the channel is closed. isReading lets Close hold off for 10 ms
                // while this runs.
                isReading = true;
                buff = null;
                try
                {
                    if (isConnect)
                    {
                        length = serialport.BytesToRead;
                        if (length > 0)
                        {
                            buff = new byte[length];
                            serialport.Read(buff, 0, buff.Length);
                        }
                    }
                }
                catch (Exception ex)
                {
                    buff = null;
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "SerialPortChannel.Reader() error: " + ex.Message);
                }
                isReading = false;
            }
        }
        /// <summary>
        /// Callback shapes: raw frame bytes, plain text, text with an index (-1 for modem lines),
        /// any object, and a log message.
        /// </summary>
        public delegate void DelegateMessageBytes(byte[] data);
        public delegate void DelegateMessageString(string s);
        public delegate void DelegateMessageStringInt(string s, int index);
        public delegate void DelegateMessageObject(object s);
        public delegate void DelegateMessageLog(StdLogger.LogMes mes);


        /// <summary>
        /// TCP implementation of IChannel. It serves outgoing connections, opened through
        /// Properties or RemoteEndPoint and then Open, and sockets accepted by StdServer. A
        /// dedicated thread receives chunks and feeds them to a scanner set to 126 and 13, whose
        /// completed buffers go to OnMessageDeposite. Connection, failure and close are reported
        /// through OnChannelStateChange.
        /// </summary>
        public class TCPChannel : IChannel
        {
            public event NetKernel.DelegateChannelStateChange OnChannelStateChange;

            private ChannelSetting tranciverSetting;
            /// <summary>
            /// установки трансивера
            /// </summary>
            public ChannelSetting Setting
            {
                get { return tranciverSetting; }
                set { tranciverSetting = value; }
            }
            private ChannelType channelType;
            public ChannelType ChannelType
            {
                get { return channelType; }
                set { channelType = value; }
            }
            /// <summary>
            /// Called on the receive thread with each completed frame.
            /// </summary>
            private DelegateMessageBytes onMessageDeposite;
            public DelegateMessageBytes OnMessageDeposite
            {
                get { return onMessageDeposite; }
                set { onMessageDeposite = value; }
            }
            public byte StartByte
            {
                get { return startByte; }
                set { startByte = value; }
            }
            public byte StopByte
            {
                get { return stopByte; }
                set { stopByte = value; }
            }
            public string Properties
            {
                get
                {
                    GetProperty(out properties);
                    return properties;
                }
                set
                {
                    properties = value;
                    SetProperty(properties);
                }
            }
            public string Name
            {
                get { return name; }
            }
            /// <summary>
            /// Re-reads socket.Connected whenever a socket exists. Connected reflects the last send
            /// or receive, so a peer that vanished without closing can still show true until an
            /// operation fails. After Close the socket is null and the cached false is returned.
            /// </summary>
            public bool IsConnect
            {
                get
                {
                    if (socket != null)
                        isConnect = socket.Connected;
                    return isConnect;
                }
            }
            public IPEndPoint LocalEndPoint
            {
                get { return localEndPoint; }
            }
            /// <summary>
            /// Setting it also renames the channel to "IP:" plus the endpoint. Open connects to
            /// this endpoint, so set it before calling Open; a null value makes the setter throw.
            /// </summary>
            public IPEndPoint RemoteEndPoint
            {
                get { return remoteEndPoint; }
                set
                {
                    remoteEndPoint = value;
                    name = "IP:" + remoteEndPoint.ToString();
                }
            }

            int timeOutWrite;

            Socket socket;
            IPEndPoint localEndPoint;
            IPEndPoint remoteEndPoint;
            /// <summary>
            /// Connection attempts left; TryConnect decrements it before each BeginConnect.
            /// </summary>
            int attemptCount;
            bool isConnect;
            /// <summary>
            /// Set by Close and cleared by Open. While it is set, Write, Read and further connect
            /// attempts do nothing.
            /// </summary>
            bool isDisposed;

            string properties;
            /// <summary>
            /// Prevents overlapping connects. Connect sets it, and it is cleared when the attempts
            /// run out or by Close. It stays set after a successful connect, so Open returns false
            /// until Close clears it.
            /// </summary>
            bool isRunConnect;
            ProScaner scanerCounter;
            string name = "TCP channel";
            byte startByte = 126;
            byte stopByte = 13;
            byte[] receiveBuffer = new byte[2048];
            /// <summary>
            /// Receive buffer for one chunk: each ReadChunk reads at most 1024 bytes into it and
            /// copies them out before scanning.
            /// </summary>
            byte[] buff = new byte[1024];
            int receiveBufferCount;
            int receiveBufferOffset;
            private void InitScan()
            {
                scanerCounter = new ProScaner(512);
                scanerCounter.StartByte = 126;
                scanerCounter.StopByte = 13;
            }

            public TCPChannel()
            {
                InitScan();
                IPAddress address = null;
                IPAddress.TryParse("127.0.0.1", out address);
                remoteEndPoint = new IPEndPoint(address, 1);

                name = "IP:" + remoteEndPoint.ToString();
                isConnect = false;
            }


            /// <summary>
            /// Wraps a socket that is already connected, such as one accepted by StdServer, and
            /// starts its receive thread at once. OnMessageDeposite should be assigned promptly,
            /// because frames completed while it is null are dropped.
            /// </summary>
            public TCPChannel(Socket socket)
            {
                InitScan();
                this.socket = socket;
                remoteEndPoint = (IPEndPoint)this.socket.RemoteEndPoint;
                name = "IP:" + remoteEndPoint.ToString();
                isConnect = this.socket.Connected;
                StartReceive();
            }
            Scaner scaner = new Scaner();
            private void BindSocket()
            {
                try
                {
                    socket.Bind(localEndPoint);
                }
                catch (Exception ex)
                {
                    Log.Message(NetKernel.LogLevel.Error, "TCPChannel.BindSocket() Can not Bind to " + localEndPoint + " error: " + ex.Message);
                    this.Close();
                    return;
                }
                Log.Message(NetKernel.LogLevel.Info, "ТСP:  привязка к локальной точки доступа: " + localEndPoint);
            }
            /// <summary>
            /// Starts a connection sequence with the given number of attempts, unless one is
            /// already running or the channel is closed.
            /// </summary>
            private void Connect(IPEndPoint remoteEndPoint, int attemptCount)
            {
                if (!isDisposed && !isRunConnect)
                {
                    isRunConnect = true;
                    isConnect = false;
                    this.remoteEndPoint = remoteEndPoint;
                    this.attemptCount = attemptCount;
                    TryConnect();
                }
            }

            /// <summary>
            /// Spends one attempt per BeginConnect, and OnConnect calls back here after each
            /// failure. With 3 attempts the socket tries three times. The fourth call finds none
            /// left: it reports "ошибка подключения" through OnChannelStateChange, clears the guard
            /// and closes the channel, which reports the close as well.
            /// </summary>
            private void TryConnect()
            {
                try
                {
                    if (!isDisposed)
                    {
                        if (attemptCount > 0)
                        {
                            attemptCount -= 1;
                            NetKernel.Log.Message(NetKernel.LogLevel.Info, "ТСP: Попытка подключения к " + remoteEndPoint + "...");
                            socket.BeginConnect(remoteEndPoint, OnConnect, null);
                        }
                        else
                        {
                            if (OnChannelStateChange != null)
                            {
                                ChannelStateArg arg = new ChannelStateArg();
                                arg.isConnect = false;
                                arg.message = "ошибка подключения";
                                OnChannelStateChange(this, arg);
                            }
                            NetKernel.Log.Message(NetKernel.LogLevel.Error, "ТСP: Подключиться к " + remoteEndPoint + " не удалось. Завершение подключения...");
                            isRunConnect = false;
                            Close();
                        }
                    }

                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "TChannel.TryConnect() error: " + ex.Message);
                }


            }

            /// <summary>
            /// Completes an attempt on a thread-pool thread under lock(this). On success it records
            /// both endpoints, starts the receive thread and reports "открыт". An exception from
            /// EndConnect is logged, and TryConnect starts the next attempt. When Close has already
            /// dropped the socket, the callback does nothing.
            /// </summary>
            private void OnConnect(IAsyncResult asyncResult)
            {
                lock (this)
                {
                    try
                    {
                        if (socket != null)
                        {
                            socket.EndConnect(asyncResult);
                            localEndPoint = (IPEndPoint)socket.LocalEndPoint;
                            remoteEndPoint = (IPEndPoint)socket.RemoteEndPoint;
                            isConnect = socket.Connected;
                            if (isConnect)
                            {
                                StartReceive();
                                localEndPoint = (IPEndPoint)socket.LocalEndPoint;
                                NetKernel.Log.Message(NetKernel.LogLevel.Info, "ТСP: Совершено подключение {1} -> {0}", remoteEndPoint, localEndPoint);
                                if (OnChannelStateChange != null)
                                {
                                    ChannelStateArg arg = new ChannelStateArg();
                                    arg.isConnect = true;
                                    arg.message = "открыт";
                                    OnChannelStateChange(this, arg);
                                }                                
                            }
                            else
                            {
                                NetKernel.Log.Message(NetKernel.LogLevel.Info, "ТСP: Подключения нет.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Error, "ТСP: невозможно совершить подкючение к " + remoteEndPoint + ". Ошибка: " + ex.Message);
                        this.TryConnect();
                    }
                }
            }

            /// <summary>
            /// метод передачи данных
            /// </summary>
            /// <param name="buff"></param>
            public void Write(byte[] buff)
            {
                
                try
                {
                    // Sends on the caller's thread and logs when fewer bytes were accepted than
                    // given. On a channel that was never opened the socket is null, and the
                    // resulting exception is only logged.
                    if (buff != null && !isDisposed && socket.Connected)
                    {
                        int i = socket.Send(buff);
                        if (i != buff.Length)
                        {
                            Log.Message(LogLevel.Error, "TCPChannel.Writer() sended=" + i + ", buffer length=" + buff.Length);
                        }
                        #region получаем красивую строку
                        if (NetKernel.Log.EnablePortReceive)
                        {
                            char[] chars = Packet.encoding.GetChars(buff);
                            string line = null;
                            for (int ii = 0; ii < chars.Length; ii++)
                            {
                                if (buff[ii] != 0)
                                    line += chars[ii];
                            }
                            Log.Message(NetKernel.LogLevel.Send, "'{0}'", line);
                        }
                        #endregion

                    }

                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "TCPChannel.Writer() error: " + ex.Message);
                }
            }
            /// <summary>
            /// Читатель
            /// </summary>
            /// <param name="buff"></param>
            public void Read(out byte[] buff)
            {
                buff = null;
                try
                {
                    // Waits up to 1000 microseconds (Poll takes microseconds) for data and reads
                    // what is available. A readable socket with 0 bytes available means the peer
                    // closed, and buff stays null. Errors other than WouldBlock close the channel.
                    if (!isDisposed && socket.Connected)
                    {
                        if (socket.Poll(1000, SelectMode.SelectRead))
                        {
                            int i = socket.Available;
                            if (i > 0)
                            {
                                buff = new byte[i];
                                socket.Receive(buff);
                            }
                        }
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Info, "{0}. Receiver. 2 Unexpected exception: {1}.", name, ex.Message);
                    Close();
                    buff = null;
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode != SocketError.WouldBlock)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Info, "{0}: {1}.", name, ex.Message);
                        Close();
                        buff = null;
                    }
                }
                catch (Exception ex)
                {
                    NetKernel.Log.Message(NetKernel.LogLevel.Error, "{0}. Receiver. 3 Unexpected exception: {1}.", name, ex.Message);
                    Close();
                    buff = null;
                }
            }
            
            /// <summary>
            /// открывает сокет и производит подключение по заранее заданным настройкам
            /// </summary>
            public bool Open()
            {
                // Starts an asynchronous connect to RemoteEndPoint with three attempts and returns
                // true once that starts, not once it succeeds; OnChannelStateChange reports the
                // outcome. A connect already in progress makes it return false. A connected
                // channel is closed first, which also drops the socket, so a new one is created.
                bool result = false;
                try
                {
                    if (isRunConnect)
                        return false;
                    if (isConnect)
                    {
                        this.Close();
                        System.Threading.Thread.Sleep(10);
                    }
                    if (socket == null)
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);


                    if (socket != null)
                    {
                        // isDisposed is cleared so that the connect and later reads and writes are
                        // allowed again after a previous Close.
                        isDisposed = false;                        
                        this.name = "IP:" + remoteEndPoint.ToString();
                        Connect(remoteEndPoint, 3);
                        result = true;
                    }
                    else
                        result= false;
                }
                catch (Exception ex)
                {
                    Log.Message(LogLevel.Error, "Ошибка открытия TCP соединения: " + ex.Message);
                    result = false;
                }
                return result;
            }
            /// <summary>
            /// закрывает сокет
            /// </summary>
            public void Close()
            {
                // Runs once per open cycle under lock(this). It blocks further I/O and closes and
                // drops the socket, which makes a Receive blocked on the receive thread fail and
                // ends that thread. Then it reports "Закрыт". Later calls do nothing until Open
                // clears isDisposed.
                lock(this)
                {
                    if (!isDisposed)
                    {
                        isDisposed = true;
                        isConnect = false;
                        isRunConnect = false;
                        if (socket != null)
                        {
                            socket.Close();
                        }
                        socket = null;
                        if (OnChannelStateChange != null)
                        {
                            ChannelStateArg arg = new ChannelStateArg();
                            arg.isConnect = false;
                            arg.message = "Закрыт";
                            OnChannelStateChange(this, arg);
                        }
                    }
                }
                
            }
            /// <summary>
            /// Text form "ToString();address;port" of the remote endpoint, with the default
            /// type-name text as its first part.
            /// </summary>
            private void GetProperty(out string s)
            {
                s = "" + this + ";" + remoteEndPoint.Address.ToString() + ";" + remoteEndPoint.Port.ToString();
            }
            /// <summary>
            /// Applies a saved address and port when the first part equals this channel's
            /// ToString() and there are three parts. A port that does not parse becomes 0. A
            /// malformed address makes IPAddress.Parse throw, which is logged and leaves the
            /// endpoint unchanged. The socket is not touched, so the new target takes effect at the
            /// next Open.
            /// </summary>
            private void SetProperty(string s)
            {
                if (s != null)
                {
                    try
                    {
                        string[] ss = s.Split(';');
                        if (ss != null)
                        {
                            if (ss[0] == this.ToString() && ss.Length == 3)
                            {
                                string ip = ss[1];
                                int port = 0;
                                int.TryParse(ss[2], out port);
                                remoteEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                                name = "IP:" + remoteEndPoint.ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Error, this + ".SetProperty error: " + ex.Message);
                    }

                }
            }


            /// <summary>
            /// Starts a new foreground thread for receiving, only when the socket is connected;
            /// each successful connect starts one.
            /// </summary>
            private void StartReceive()
            {
                if (isConnect)
                {

                    Thread receiveThread = new Thread(DoReceive);
                    receiveThread.Start();
                    NetKernel.Log.Message(LogLevel.Info, name + ". Запущен процесс чтения данных");
                }
            }
            /// <summary>
            /// Keeps reading chunks until ReadChunk reports that the connection is gone.
            /// </summary>
            private void DoReceive()
            {
                while (ReadChunk()) { }
                NetKernel.Log.Message(LogLevel.Info, name + ". Процесс чтения остановлен");
            }

            /// <summary>
            /// Blocks in Receive until bytes arrive, passes a copy of exactly the received bytes to
            /// the scanner, and returns true. Receive returning 0 means the peer closed the
            /// connection, so the channel is closed and false ends the thread. A WouldBlock error
            /// waits 1 ms and retries; any other error closes the channel. When 10 bytes arrive,
            /// chunk is a new 10-byte array, so bytes left in buff from an earlier, longer chunk
            /// never reach the scanner.
            /// </summary>
            private bool ReadChunk()
            {
                while (isConnect && socket != null)
                {
                    try
                    {
                        receiveBufferCount = socket.Receive(buff);

                        #region формируем строку для вывода
                        if (NetKernel.Log.EnablePortReceive && buff != null)
                        {
                            string hex = null;
                            for (int i = 0; i < receiveBufferCount; i++)
                            {
                                hex += buff[i].ToString("X2") + " ";
                            }

                            Log.Message(NetKernel.LogLevel.Receiv, "'{0}'", hex);
                        }
                        #endregion

                        if (receiveBufferCount < 1)
                        {
                            NetKernel.Log.Message(NetKernel.LogLevel.Info, "{0} Разъединение.", name);
                            Close();
                            return false;
                        }
                        int length = receiveBufferCount;
                        byte[] chunk = new byte[length];
                        Array.Copy(buff, chunk, length);
                        byte[] buffer = null;
                        if (scanerCounter.Scan(chunk, out buffer))
                        {
                            if (OnMessageDeposite != null)
                                OnMessageDeposite(buffer);
                        }                        
                        return true;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Info, "{0}. Прием данных. ObjectDisposedException: {1}.", name, ex.Message);
                        this.Close();
                        return false;
                    }
                    catch (SocketException ex)
                    {
                        if (ex.SocketErrorCode != SocketError.WouldBlock)
                        {
                            NetKernel.Log.Message(NetKernel.LogLevel.Info, "{0}: Прием данных.SocketException: {1}.", name, ex.Message);
                            this.Close();
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        NetKernel.Log.Message(NetKernel.LogLevel.Error, "{0}. Прием данных. Exception: {1}.", name, ex.Message);
                        this.Close();
                        return false;
                    }


                    Thread.Sleep(1);
                }
                return false;
            }
            
        }
        
        /// <summary>
        /// результат события ChanelStateChange
        /// </summary>
        public struct ChannelStateArg
        {
            /// <summary>
            /// "открыт" или "закрыт"
            /// </summary>
            public string message;
            /// <summary>
            /// состояние подключения: false - нет
            /// </summary>
            public bool isConnect;

        }

        /// <summary>
        /// Contract that EvoTransceiver works through: it writes framed bytes, receives completed
        /// frames through OnMessageDeposite, and stops on a disconnect reported by
        /// OnChannelStateChange. SerialPortChannel and TCPChannel implement it.
        /// </summary>
        public interface IChannel
        {
            /// <summary>
            /// внешний делегат на события ChanelStateChange
            /// </summary>
            event DelegateChannelStateChange OnChannelStateChange;

            /// <summary>
            /// читатель байтового массива
            /// </summary>
            /// <param name="buff"></param>
            void Read(out byte[] buff);
            /// <summary>
            /// записыватель байтового массива
            /// </summary>
            /// <param name="buff"></param>
            void Write(byte[] buff);
            /// <summary>
            /// делегат принятия пакета оборудованием
            /// </summary>
            DelegateMessageBytes OnMessageDeposite { get; set; }
            /// <summary>
            /// открыть
            /// </summary>
            /// <returns></returns>
            bool Open();
            /// <summary>
            /// состояние подключения
            /// </summary>
            bool IsConnect { get; }
            /// <summary>
            /// Both implementations report the close through OnChannelStateChange, which
            /// EvoTransceiver uses to stop a running transmission.
            /// </summary>
            void Close();
            /// <summary>
            /// возвращает название канала
            /// </summary>
            string Name { get; }
            /// <summary>
            /// свойства канала в виде строки, для сохранения в конфигурацию программы
            /// </summary>
            string Properties { get; set; }
            /// <summary>
            /// SendCurrentPacket sets both before each send, to the reply's first and last byte.
            /// </summary>
            byte StartByte { get; set; }
            byte StopByte { get; set; }
            /// <summary>
            /// EvoTransceiver.SetChannel reads and copies this, so it must be set before the
            /// channel is handed over.
            /// </summary>
            ChannelSetting Setting { get;   set  ; }
            /// <summary>
            /// тип канала - RS232, RS485, TCP Client, TCP Server
            /// </summary>
            ChannelType ChannelType { get; set; }            
        }
        /// <summary>
        /// возможные типы каналов
        /// </summary>
        public enum ChannelType
        {
            serial,
            tcp,
            tcp_server,
            serial_comun,
            tcp_comun
        }
        /// <summary>
        /// тип соединения
        /// </summary>
        public enum ConnectType 
        { 
            /// <summary>
            /// EvoTransceiver.Send and Receive change the bytes only for the two communicator
            /// values; this value passes packets through unchanged.
            /// </summary>
            line_SerialTCP, //TCP или SERIAL
            communicator_RS485,//через коммуникатор RS485
            communicator_radio//через коммутатор радиоканал
        }

        /// <summary>
        /// делегат события изменения состояния канала
        /// </summary>
        public delegate void DelegateChannelStateChange(IChannel channel, ChannelStateArg arg);

        /// <summary>
        /// представляет дискретные уровни записи лога
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// Send and Receiv are the levels that EnableChannelReceive filters out. Each value has
            /// its own label in LogMes.
            /// </summary>
            Debug,
            Error,
            Info,
            Trans,
            ChannelReceive,
            Send,
            Receiv,
            modem
        }

    }
}
