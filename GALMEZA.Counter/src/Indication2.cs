/*
 * Reads one value block from the meter and reports either that block or the failure text; each
 * request queues the default packet alone.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Returns the raw 13-character block at offset 5 of the reply without splitting it.
	/// </summary>
	public class Indication2 : Field
	{
		public override void Computing()
		{
			base.Computing();
			try
			{
				if (EnableRead)
				{
					if (Result == StatesResult.Правильный)
					{
						AddValueToRead(Answer.Substring(5, 13));
					}
					else
					{
						// On failure the result state is shown as text, so a value is added either
						// way.
						AddValueToRead(ResultToString(Result));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "Indication2::Computing() error: " + ex.Message);
			}
		}

		public override void Read()
		{
			base.Read();
			// Exactly one reply is expected, matching the single packet queued next.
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
