/*
 * Holds one received byte packet with its ASCII text and prints it to the console in green between
 * quotes. Each carriage return (byte 13) is shown as a visible marker, so line ends inside the
 * packet can be seen.
 */
using System;
using System.Text;

namespace GALMEZA
{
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
                // ASCII decoding yields one char per byte, so arr and data share indexes, and
                // bytes above 127 come out as '?'.
                char[] arr = ASCIIEncoding.ASCII.GetChars(data);
                Console.Write("'");
                for (int i = 0; i < arr.Length; i++)
                {
                    if (data[i] == 13)
                    {
                        Console.Write("Ё");
                    }
                    else
                    {
                        Console.Write(arr[i]);
                    }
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
