/*
 * Tracks a modem's last reported status and whether it is in command or data mode, driven by
 * status callbacks from a serial-port channel. Setting Channel wires a SerialPortChannel's
 * OnModemStatus to DataReceive, while other channel types are stored with no status hook. Each
 * callback updates State and Regim, then passes the text on to NewMessage subscribers.
 */
using System;
using System.Text;
using static GALMEZA.NetKernel;

namespace GALMEZA
{
    public class Modem
    {        
        public enum ModemRegim
        {
            command,
            data
        }

        public enum ModemState
        {
            OK, 
            CONNECT,
            CONNECT_9600,
            RING, 
            NO_CARRIER, 
            ERROR, 
            NO_DIALTONE, 
            BUSY, 
            NO_ANSWER,
            READY
        }
        
        public ModemState State { get; set; }       
        public ModemRegim Regim { get; set; }
        private IChannel channel = null;
        private Encoding encoding = Encoding.GetEncoding(866);
        public event DelegateMessageString NewMessage;

        public Modem()
        {
            // The modem starts in data mode until a status callback says otherwise.
            Regim = ModemRegim.data;
        }

        public IChannel Channel
        {
            get { return channel; }
            set
            {
                this.channel = value;
                SetMessageDelegate(value);
            }
        }

        private void SetMessageDelegate(IChannel Channel)
        {
            if (Channel != null)
            {
                if (Channel is SerialPortChannel)
                {
                    SerialPortChannel spChannel = (SerialPortChannel)Channel;
                    // Plain assignment replaces any handler already on the channel, so only the
                    // modem set last receives its status.
                    spChannel.OnModemStatus = new DelegateMessageStringInt(DataReceive);
                }
            }
        }

        private void DataReceive(string s, int index)
        {
            string statusMess = null;
            // index is the status's position in ModemState, so 3 gives RING and command mode. A
            // value of -1 leaves State and Regim unchanged and only forwards the text.
            if (index > -1)
            {
                try
                {
                    State = (ModemState)index;
                }
                catch
                {
                    State = ModemState.ERROR;
                }

                // Only READY returns the modem to data mode; every other status, CONNECT included,
                // switches it to command mode.
                if (State == ModemState.READY)
                {
                    Regim = ModemRegim.data;
                    statusMess = Environment.NewLine + "Включен режим передачи данных";
                }
                else
                {
                    Regim = ModemRegim.command;
                }
            }

            if (NewMessage != null)
            {
                // A null statusMess joins as empty text, so only READY adds the note line.
                NewMessage(s + statusMess);
            }
        }
    }
}
