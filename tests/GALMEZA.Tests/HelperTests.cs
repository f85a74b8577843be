/*
 * Tests NetKernel helpers without a network: ArrayToString, three frame scanners, QueueExt and
 * Clock. Each scanner keeps unfinished bytes between Scan calls, so the tests feed frames in
 * pieces and check what comes back once the CR arrives.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using static GALMEZA.NetKernel;

namespace GALMEZA.Tests
{
    // сканеры кадров, очередь, часы и ArrayToString
    public class HelperTests
    {
        static byte[] B(string s) { return Encoding.ASCII.GetBytes(s); }
        static string S(byte[] b) { return b == null ? null : Encoding.ASCII.GetString(b); }

        [Fact]
        public void ArrayToStringJoinsEachElementOnce()
        {
            Assert.Equal("1 2 3", ArrayToString(new byte[] { 1, 2, 3 }));
            Assert.Equal("1 2 3", ArrayToString(new[] { 1, 2, 3 }));
            Assert.Equal("a b", ArrayToString(new[] { "a", "b" }));
            // An empty array gives null, not an empty string.
            Assert.Null(ArrayToString(new byte[0]));
        }

        [Fact]
        public void ProScanerCutsFramesAcrossChunks()
        {
            var scanner = new ProScaner(64);
            byte[] frame;
            // Bytes before '~' are dropped and no CR has come yet, so Scan gives false; the next
            // chunk completes ~001R and leaves ~002 waiting for the CR in the third chunk.
            Assert.False(scanner.Scan(B("xx~00"), out frame));
            Assert.True(scanner.Scan(B("1R\r~002"), out frame));
            Assert.Equal("~001R\r", S(frame));
            Assert.True(scanner.Scan(B("S\r"), out frame));
            Assert.Equal("~002S\r", S(frame));

            var scanner3 = new ProScaner3(64);
            // In ProScaner3 a second '~' before any CR restarts the frame, so ~~01 yields ~01, and
            // the leading CR yields nothing.
            Assert.True(scanner3.Scan(B("\r~~01\r~02"), out frame));
            Assert.Equal("~01\r", S(frame));
            Assert.False(scanner3.Scan(B("x"), out frame));
            Assert.True(scanner3.Scan(B("\r"), out frame));
            Assert.Equal("~02x\r", S(frame));
        }

        [Fact]
        public void ProScaner2GivesEveryFrameWithItsSecondMarker()
        {
            var scanner = new ProScaner2(96) { StartByte = 0x7E, EndByte = 13, NextByteStart = 1, EnableNextByte = true };
            List<BytePacket> list;
            // радио 7E 01 01 01, кадр без маркера, RS485 7E 01 00 00 в двух частях
            scanner.Scan(B("~\x01\x01\x01}^001\r~\x02z\r~\x01\x00\x00}^0"), out list);
            // NextByteStart 1 with EnableNextByte makes a frame count only if 01 follows 7E, so
            // the 7E 02 frame is dropped; escaped 7D 5E stays in the returned line, and the split
            // third frame waits for its second part.
            Assert.Equal(new[] { "~\x01\x01\x01}^001\r" }, list.Select(p => p.line));
            scanner.Scan(B("01\r"), out list);
            Assert.Equal(new[] { "~\x01\x00\x00}^001\r" }, list.Select(p => p.line));
            Assert.Empty(scanner.Bank);
        }

        [Fact]
        public void QueueExtKeepsOrderRemovesAndTimesOut()
        {
            var q = new QueueExt<string>();
            q.Deposit("a"); q.Deposit("b"); q.Deposit("a"); q.Deposit("c");
            // RemoveItems returns how many equal items it took out, here both "a".
            Assert.Equal(2, q.RemoveItems("a"));
            string item;
            Assert.True(q.Fetch(out item, 10.0));
            Assert.Equal("b", item);
            Assert.Equal(new[] { "c" }, q.ToList());
            q.Clear();
            Assert.False(q.Fetch(out item, 30.0));
            Assert.False(q.Fetch(out item, System.TimeSpan.FromMilliseconds(30)));
            // After Dispose, Deposit and Fetch both report failure.
            q.Dispose();
            Assert.False(q.Deposit("d"));
            Assert.False(q.Fetch(out item));
        }

        [Fact]
        public void ClockCountsMillisecondsSinceStart()
        {
            double t0 = Clock.Realtime();
            Thread.Sleep(30);
            double t1 = Clock.Realtime();
            Assert.InRange(t1 - t0, 25, 1000);
            // Milliseconds is expected to hold the value that the last Realtime call returned.
            Assert.Equal(t1, Clock.Milliseconds);
        }
    }
}
