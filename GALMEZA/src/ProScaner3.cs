/*
 * Splits a byte stream into frames that run from a start byte up to the next stop byte, both
 * included. Scan appends each chunk to an internal bank and searches it from a saved position,
 * returning at most one frame per call. After each search one of the Clear methods trims consumed
 * or useless bytes and resets the indices. AddToBank keeps the bank near MaxBufferCount by
 * dropping the oldest bytes. BytePacket wraps a frame's bytes with their ASCII text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GALMEZA
{
    /// <summary>
    /// extract frame from byte stream based on startBits and StopBits
    /// </summary>
    public class ProScaner3
    {
        /// <summary>
        /// Index of the next bank byte to examine; it survives between Scan calls, so bytes already
        /// checked are skipped unless a reset sets it back to 0.
        /// </summary>
        int position;
        public int Count
        {
            get { return bank.Count; }
        }
        List<byte> bank = new List<byte>();
        byte startByte = 0x7E; // '~'; 126
        /// <summary>
        /// -1 means no start byte seen yet; each later start byte overwrites it, so a frame begins
        /// at the last start byte before the stop byte.
        /// </summary>
        int startByteIndex = -1;
        byte stopByte = 0x0D;
        int stopByteIndex = -1;
        /// <summary>
        /// Upper bound on bank size, enforced in AddToBank by discarding the oldest bytes.
        /// </summary>
        int maxBufCount = 256;

        public ProScaner3(int MaxBufferCount)
        {
            position = 0;
            maxBufCount = MaxBufferCount;
        }
        

        public class BytePacket
        {
            public byte[] data;
            public string line;

            public BytePacket(byte[] b)
            {
                // The text form is decoded as ASCII, so bytes above 127 do not keep their values
                // in line.
                data = b; line = Encoding.ASCII.GetString(data);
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

                // Restores the console colour after the green hex dump.
                Console.ForegroundColor = ConsoleColor.White;
            }
        }

        public byte StartByte
        {
            set { startByte = value; }
            get { return startByte; }
        }

        public byte StopByte
        {
            set { stopByte = value; }
            get { return stopByte; }
        }

        /// <summary>
        /// scan part of data and try to find package inside
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="data"></param>
        /// <returns>true if data was found; false if not found and bank was cleared</returns>
        public bool Scan(byte[] buf, out byte[] data)
        {
            bool found = false;
            data = null;

            AddToBank(buf);

            int count = bank.Count;
            // Stops at the first frame, so later frames stay in the bank for the next call, which
            // can pass an empty array to drain them.
            while (position < count && !found)
            {
                if (bank[position] == startByte)
                {
                    startByteIndex = position;
                }
                if (startByteIndex > -1 && stopByteIndex < 0)
                {
                    // Requiring the stop to come after the start keeps a single byte from closing
                    // its own frame when StartByte equals StopByte.
                    if (bank[position] == stopByte && startByteIndex < position)
                    {
                        stopByteIndex = position;

                        // Example: bank 7E 41 42 0D gives start 0, stop 3, so sizePack is 4 and
                        // the frame holds all four bytes.
                        int sizePack = stopByteIndex - startByteIndex + 1;
                        data = new byte[sizePack];
                        
                        bank.CopyTo(startByteIndex, data, 0, sizePack);
                        found = true;
                    }
                }
                position++;
            }

            if (found)
            {
                ClearStopBytes();
            }
            else
            {
                if (startByteIndex > -1)
                {
                    // Keeps the open frame but drops the bytes before its start byte.
                    ClearFirstBytes();
                }
                else
                {
                    // Reached when no start byte was found; the bank is cleared only if it exceeds
                    // the limit.
                    ClearBufferOverfloy();
                }
            }

            return found;
        }

        void AddToBank(byte[] buf)
        {
            int s = bank.Count + buf.Length;
            if (s>maxBufCount)
            {
                //buffer overflow
                int d = bank.Count + buf.Length - maxBufCount;

                if (d <= bank.Count)
                {
                    bank.RemoveRange(0, d);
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

        void ClearStopBytes()
        {
            //cleanup old bits
            int d = stopByteIndex + 1;
            // Removes the frame and everything before it, so the next scan starts just after the
            // stop byte.
            bank.RemoveRange(0, d);
            position = 0;
            startByteIndex = -1;
            stopByteIndex = -1;
        }
        void ClearFirstBytes()
        {
            // max distinc from start to stop bits, i have to remove all below, because they will not give me any frame
            int d = startByteIndex;
            bank.RemoveRange(0, d);
            position = 0;
            // The start byte now sits at index 0, and position 0 makes the next call rescan from
            // it.
            startByteIndex = 0;
            stopByteIndex = -1;
        }

        void ClearBufferOverfloy()
        {
            if (bank.Count > maxBufCount)
            {
                bank.Clear();
                position = 0;
                startByteIndex = -1;
                stopByteIndex = -1;
            }
        }
    }
}
