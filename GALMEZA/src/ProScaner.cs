/*
 * Pulls packets framed by a start byte and a later stop byte (126 and 13 unless changed) out of a
 * byte stream that arrives in chunks. Each Scan appends the chunk to a capped bank, resumes at the
 * stored position and returns the first complete frame, markers included. The position and start
 * index persist between calls, so a frame split across chunks is finished later, and the bank is
 * trimmed after every call. Only one frame comes back per call, so frames still in the bank need
 * another Scan, even with an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GALMEZA
{
    public class ProScaner
    {
        public int Count
        {
            get
            {
                return bank.Count;
            }
        }

        private int position = 0;
        private List<byte> bank = new List<byte>();
        private byte startByte = 126;
        private int startByteIndex = -1;
        private byte stopByte = 13;
        private int stopByteIndex = -1;
        private int maxBufCount = 256;

        public ProScaner(int MaxBufferCount)
        {     
            position = 0;
            maxBufCount = MaxBufferCount;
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

        public bool Scan(byte[] buf, out byte[] data)
        {
            bool result = false;
            data = null;
            AddToBank(buf);
            int count = bank.Count;
            while (position < count && result == false)
            {                
                if (bank[position] == startByte) 
                {
                    // A later start byte replaces an earlier one. In ~A~B followed by a carriage
                    // return, only the last three bytes are returned.
                    startByteIndex = position;
                }
                else if (startByteIndex > -1 && stopByteIndex < 0 && bank[position] == stopByte && startByteIndex < position)
                {        
                    stopByteIndex = position;
                    // Both markers are included in the frame: start at 2 and stop at 5 give 4
                    // bytes.
                    int sizePack = stopByteIndex - startByteIndex + 1;
                    data = new byte[sizePack];
                    bank.CopyTo(startByteIndex, data, 0, sizePack);
                    result = true;
                }                
                position++;
            }

            if (result)
            {
                ClearStopBytes();
            }
            else if (startByteIndex > -1)
            {
                // With no stop yet, the bytes before the start are dropped, the start moves to
                // index 0, and the next call rescans from there.
                ClearFirstBytes();
            }
            else
            {
                ClearBufferOverfloy();
            }

            return result;
        }

        private void AddToBank(byte[] buf)
        {
            int sum = bank.Count + buf.Length;
            if (sum > maxBufCount)
            {
                // Drops just enough from the front to fit the limit: bank 250, buf 10 and max 256
                // remove 4. A buf longer than the limit empties the bank and is kept whole, and
                // ClearBufferOverfloy then clears it if no start byte turns up.
                int remCount = bank.Count + buf.Length - maxBufCount;
                if (remCount <= bank.Count)
                {
                    bank.RemoveRange(0, remCount);
                    // Removal shifts every index, so the stored indexes are cleared and the
                    // remaining bytes are rescanned from 0.
                    position = 0;
                    startByteIndex = -1;
                    stopByteIndex = -1;
                }
                else
                {
                    bank.Clear();
                    position = 0;
                    startByteIndex = -1;
                    stopByteIndex = -1;
                }
            }
            bank.AddRange(buf);            
        }

        private void ClearStopBytes()
        {
            int cl = stopByteIndex + 1;
            bank.RemoveRange(0, cl);
            position = 0;
            startByteIndex = -1;
            stopByteIndex = -1;
        }

        private void ClearFirstBytes()
        {
            int cl = startByteIndex;
            bank.RemoveRange(0, cl);
            position = 0;
            startByteIndex = 0;
            stopByteIndex = -1;
        }

        private void ClearBufferOverfloy()
        {
            if (bank.Count > maxBufCount)
            {
                bank.Clear();
                position = 0;
                startByteIndex = -1;
                stopByteIndex = -1;
            }
        }

        /// <summary>
        /// Same holder as the top-level BytePacket, but it prints each byte as two hex digits.
        /// Inside ProScaner, the name BytePacket means this nested type.
        /// </summary>
        public class BytePacket
        {
            public byte[] data;
            public string line;

            public BytePacket(byte[] b)
            {
                this.data = b;
                line = ASCIIEncoding.ASCII.GetString(data);
            }

            public void Print()
            {
                if (data != null && data.Length > 0)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.Write("'");
                    for (int i = 0; i < data.Length; i++)
                    {
                        Console.Write(data[i].ToString("X2") + " ");
                    }
                    Console.Write("'");
                    Console.WriteLine();
                }
                else
                {
                    Console.WriteLine("data count = 0");
                }
                Console.ForegroundColor = ConsoleColor.White;
            }
        }
    }
}
