/*
 * Turns the reply to a calibration write into a status line; Read, Write and WriteGroup each call
 * the base method first and then queue the default packet.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	public class CalibrationClock : Field
	{
		public override void Computing()
		{
			base.Computing();
			try
			{
				if (EnableWrite)
				{
					if (Result == StatesResult.Правильный)
					{
						// Cleared first so this status replaces values left from an earlier reply.
						ClearValueFromRead();
						// "Y" at offset 6 means the value was written; either way, offset 7 holds
						// the meter's 3-character value.
						string s = Answer.Substring(6, 1);
						if (s == "Y")
						{
							AddValueToRead("Записано значение: " + Answer.Substring(7, 3));
						}
						else
						{
							AddValueToRead("Не записано! тек. значение: " + Answer.Substring(7, 3));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "CalibrationClock::Computing() error: " + ex.Message);
			}	
		}

		public override void Read()
		{
			base.Read();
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
			// Unlike Write, this adds nothing to CountWriteCommands.
			AddPacs(DefaultPack);
		}

	}
}
