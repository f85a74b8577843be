/*
 * Extracts a two-character time value from the reply and shows it, or shows the result text when
 * the reply was not correct. A read sends the default packet once.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	public class IndicationTime : Field
	{
		public override void Computing()
		{
			base.Computing();
			try
			{
				if (EnableRead)
				{
					// <STX>0000000048375RE01+03626.363*11'CRC<ETX>
					if (Result == StatesResult.Правильный)
					{
						// In a 21-character reply the value sits at Answer offset 13, which is
						// offset 8 of the 13-character slice taken from offset 5; any other length
						// takes it from offset 6.
						if (Answer.Length == 21)
						{
							string s = Answer.Substring(5, 13);
							string s1 = s.Substring(8, 2);
							AddValueToRead(s1);
						}
						else
						{
							AddValueToRead(Answer.Substring(6, 2));
						}
					}
					else
					{
						AddValueToRead(ResultToString(Result));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "IndicationTime::Computing() error: " + ex.Message);
			}
		}

		public override void Read()
		{
			base.Read();
			CountIsReading = 1;
			AddPacs(DefaultPack);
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
