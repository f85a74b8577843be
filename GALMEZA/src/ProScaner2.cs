/*
 * Splits a byte stream arriving in chunks into packets that run from StartByte to EndByte,
 * optionally requiring NextByteStart right after the start byte; all three markers are 0 until
 * set. Scan appends each chunk to the bank, walks it from the pending start and adds each accepted
 * frame to a list. ClearBuffer then cuts the bank through the last end byte once a start has been
 * seen, or empties it when it outgrows maxBufCount without both markers. An exception during a
 * scan is passed to Log.Message and swallowed, and list keeps whatever was built before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static GALMEZA.NetKernel;
using System.IO.Ports;

namespace GALMEZA
{
    public class ProScaner2
    {
        /// <summary>
        /// Returns the live list rather than a copy, so a caller's changes shift the indexes Scan
        /// keeps.
        /// </summary>
        public List<byte> Bank
        {
            get
            {
                return bank;
            }
        }

        private int position = 0;
        private List<byte> bank = new List<byte>();          
        private int startIndex = -1;
        private int endIndex = -1;
        private int maxBufCount = 96;
        private bool startIsFind = false;

        private byte startByte;
        public byte StartByte
        {
            get { return startByte; }
            set
            {
                startByte = value;               
            }
        }

        private byte nextByteStart;
        public byte NextByteStart
        {
            get { return nextByteStart; }
            set
            {
                nextByteStart = value;
            }
        }

        private bool enableNextByte;
        public bool EnableNextByte
        {
            get
            {
                return enableNextByte;                
            }
            set
            {
                enableNextByte = value;
            }
        }

        private byte endByte;
        public byte EndByte
        {
            get { return endByte; }
            set
            {
                endByte = value;
            }
        }
                       
        public ProScaner2(int MaxBufferCount)
        {     
            position = 0;
            maxBufCount = MaxBufferCount;
        }

        int nextByteStartIndex = -1;

        /// <summary>
        /// n must not exceed the bank's count, since bank[i] is read directly. Both CR and LF show
        /// as the marker.
        /// </summary>
        public void PrintBank(int n)
        {
            if (bank.Count > 0)
            {
                Console.ForegroundColor = ConsoleColor.White;
                char[] arr = ASCIIEncoding.ASCII.GetChars(bank.ToArray());
                for (int i = 0; i < n; i++)
                {
                    if (bank[i] == 13 || bank[i] == 10)
                    {
                        Console.Write("Ё");
                    }
                    else
                    {
                        Console.Write(arr[i]);
                    }
                }
                Console.WriteLine();
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("bank count = 0");
            }
        }

        private List<BytePacket> AddPack(List<BytePacket> list)
        {
            if (startIndex != -1 && endIndex != -1)
            {
                // Clearing the flag means a further end byte yields a packet only after a new
                // start byte.
                startIsFind = false;
                int sizePack = endIndex - startIndex + 1;
                if (sizePack > 0)
                {
                    byte[] b = new byte[sizePack];
                    bank.CopyTo(startIndex, b, 0, sizePack);
                    // The list is created on the first packet, so callers get null when nothing is
                    // found. BytePacket here is the top-level type.
                    if (list == null) list = new List<BytePacket>();
                    list.Add(new BytePacket(b));
                }
            }
            return list;
        }

        public void Scan(byte[] buf, out List<BytePacket> list)
        {
            list = null;
            try
            {
                bank.AddRange(buf);
                
                // Resumes at the pending start, so an unfinished frame is read whole once its end
                // arrives. With no start pending, the whole bank is scanned.
                for (int i = (startIndex < 0 ? 0 : startIndex); i < bank.Count; i++)
                {
                    if (bank[i] == startByte)
                    {                        
                        startIndex = i;
                        startIsFind = true;
                    }
                                        

                    if (enableNextByte)
                    {                        
                        // The second marker counts only when it sits right after the start
                        // byte; one anywhere else leaves the index as it is.
                        if (bank[i] == nextByteStart && i - 1 == startIndex)
                        {
                            nextByteStartIndex = i;
                        }
                    }

                    // Every end byte moves endIndex, even with no start, so ClearBuffer trims
                    // through the last one seen.
                    if (bank[i] == endByte)
                    {
                        endIndex = i;
                        if (startIsFind && endIndex > startIndex)
                        {
                            if (enableNextByte)
                            {                                
                                // Example with start 0x7E, next 0x01 and end 0x0D: 7E 01 41 0D
                                // gives one 4-byte packet. 7E 41 0D gives none, yet ClearBuffer
                                // still trims it away.
                                if (nextByteStartIndex - 1 == startIndex)
                                {
                                    list = AddPack(list);
                                }                                
                            }
                            else
                            {
                                list = AddPack(list);
                            }
                        }
                    }
                }

                ClearBuffer();
            }
            catch (Exception e)
            {
                Log.Message(LogLevel.Error, this + "Scan error: " + e.Message);
            }

        }

        private void ClearBuffer()
        {
            if (bank.Count > 0)
            {
                if (bank.Count > maxBufCount)
                {
                    // Past the limit with either marker missing, the whole bank is dropped,
                    // partial frame included.
                    if (endIndex == -1 || startIndex == -1)
                    {
                        bank.Clear();
                        nextByteStartIndex = -1;
                        startIndex = -1;
                        endIndex = -1;
                        position = 0;
                    }
                }

                if (startIndex > -1 && endIndex > 0)
                {
                    // A start byte after the last end survives this trim. It is found again
                    // because startIndex resets to -1 and the next scan begins at 0.
                    bank.RemoveRange(0, endIndex + 1);
                    startIndex = -1;
                    endIndex = -1;
                    nextByteStartIndex = -1;
                    position = 0;
                }
            }
        }
    }
}
