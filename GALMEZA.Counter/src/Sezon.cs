/*
 * Reads and writes a meter's season-switch setting. A reply carries two letters, Y/N for whether
 * switching is on and W/S for the current season, which Computing turns into text such as "Вкл.
 * Зима" and stores as the read value. CompareReadAndWrite checks that text against an expected "Y"
 * or "N". Read and Write each queue the single default packet.
 */
using System;
using System.Collections.Generic;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class Sezon : Field
    {
        public override void Computing()     //расчет
        {
            base.Computing();

            try
            {
                // Nothing is recorded when reading is disabled.
                if (EnableRead)
                {
                    if (Result == StatesResult.Правильный)
                    {
                        String A = this.Answer;
                        // Character 5 is the on/off flag and character 6 the season; e.g. "Y" and
                        // "S" give "Вкл. Лето". An unknown letter leaves its part null, which
                        // concatenates as empty, e.g. " Зима".
                        String j_u = A.Substring(5, 1);
                        String j_t = A.Substring(6, 1);

                        String w_u = null;
                        String w_t = null;

                        if (j_u == "Y")
                        {
                            w_u = "Вкл.";
                        }
                        if (j_u == "N")
                        {
                            w_u = "Выкл.";
                        }

                        if (j_t == "W")
                        {
                            w_t = "Зима";
                        }
                        if (j_t == "S")
                        {
                            w_t = "Лето";
                        }

                        AddValueToRead(w_u + " " + w_t);
                    }
                    else
                    {
                        // A failed read stores the result's text, so the read list still grows by
                        // one entry per reply.
                        AddValueToRead(ResultToString(Result));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Sezon::Computing() error: " + ex.Message);
            }

        }

        public override void Read()   //чтение
        {
            // One reply is expected; CompareReadAndWrite waits until the read list reaches this
            // count.
            this.CountIsReading = 1;
            base.Read();
            AddPacs(DefaultPack);
        }                            //чтение       

        public override Boolean CompareReadAndWrite(List<String> obrazec)
        {
            Boolean result = false;

            try
            {
                // Compares only once every expected value is read; before that it marks the test
                // as in progress and records a mismatch.
                if (ListValueRead.Count > 0 && CountIsReading == ListValueRead.Count)
                {
                    this.IsProgressTest = false;

                    // Only the on/off part is compared, so the season letter never affects the
                    // outcome. A read text or expected value that fits none of these branches
                    // returns false and adds nothing to CompareResult.
                    if (ListValueRead[0] == ("Вкл. Зима") || ListValueRead[0] == ("Вкл. Лето"))
                    {
                        if (obrazec[0] == "Y")
                        {
                            CompareResult.Add(verno);
                            result = true;
                        }
                        else if (obrazec[0] == "N")
                        {
                            CompareResult.Add(lozhno);
                            result = false;
                        }
                    }
                    else if (ListValueRead[0] == ("Выкл. Зима") || ListValueRead[0] == ("Выкл. Лето"))
                    {
                        if (obrazec[0] == "N")
                        {
                            CompareResult.Add(verno);
                            result = true;
                        }
                        else if (obrazec[0] == "Y")
                        {
                            CompareResult.Add(lozhno);
                            result = false;
                        }
                    }
                }
                else
                {
                    this.IsProgressTest = true;
                    CompareResult.Add(lozhno);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Sezon::CompareReadAndWrite() error: " + ex.Message);
                // An exception, e.g. an empty obrazec list, is logged and counts as a mismatch
                // without adding to CompareResult.
                return false;
            }

            return result;
        }

        /// <summary>
        /// Queues the default packet and counts one write command; WriteGroup below does the same
        /// for a group write.
        /// </summary>
        public override void Write(string data)  //запись
        {
            base.Write(data);
            AddPacs(DefaultPack);
            this.CountWriteCommands = this.CountWriteCommands + 1;
        }

        public override void WriteGroup(string data)  //запись в группу устройств
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);   
            this.CountWriteCommands = this.CountWriteCommands + 1;

        }
    }
}
