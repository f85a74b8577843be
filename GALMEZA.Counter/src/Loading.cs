/*
 * Reads a single mode letter from a counter reply and checks it against an expected value. Read
 * sets one expected value and queues the default packet. Computing runs on the reply, keeps the
 * letter in answStr and turns it into a text label for the read list. CompareReadAndWrite then
 * compares the stored letter, not the label, once the read list holds as many values as Read
 * expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
    public class Loading : Field
    {
        private string answStr = "";
        public override void Computing()
        {
            base.Computing();
            try
            {
                if ((EnableRead == true) && (Result == StatesResult.Правильный))
                {
                    // The letter sits at offset 5 of the reply, so a reply shorter than six
                    // characters throws, and the catch below logs it. A letter outside the six
                    // handled ones is still kept in answStr but adds no label.
                    string v = Answer.Substring(5, 1);
                    answStr = v;

                    if (v == "T")
                    {
                        AddValueToRead("Телеметрия");
                    }
                    if (v == "P")
                    {
                        AddValueToRead("Поверка");
                    }
                    if (v == "O")
                    {
                        AddValueToRead("Включить");
                    }
                    if (v == "F")
                    {
                        AddValueToRead("Отключить");
                    }
                    if (v == "C")
                    {
                        AddValueToRead("Контроль");
                    }
                    if (v == "R")
                    {
                        AddValueToRead("Калибровка");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Loading::Computing() error: "
                    + ex.Message);
            }
        }
        public override void Read()
        {
            CountIsReading = 1;
            base.Read();
            AddPacs(DefaultPack);
        }
        public override bool CompareReadAndWrite(List<string> obrazec)
        {
            try
            {
                // CountIsReading is 1 after Read, so the check runs once exactly one value has
                // been added; until then the test is flagged as still in progress. An empty
                // obrazec throws on index 0 and is reported as false.
                if (CountIsReading == ListValueRead.Count)
                {
                    IsProgressTest = false;
                    if (answStr == obrazec[0])
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    IsProgressTest = true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Message(LogLevel.Error, "Loading::CompareReadAndWrite() error: "
                    + ex.Message);
                return false;
            }

        }

        public override void Write(string data)
        {
            base.Write(data);
            AddPacs(DefaultPack);
            CountWriteCommands += 1;
        }
        public override void WriteGroup(string data)
        {
            base.WriteGroup(data);
            AddPacs(DefaultPack);
            CountWriteCommands += 1;
        }
    }
}
