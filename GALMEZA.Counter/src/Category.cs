/*
 * Reads the meter category, two characters of the reply; every request queues the default packet,
 * and both write paths count one command each.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	public class Category : Field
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
						// Category is the two characters at offset 5.
						string s = Answer.Substring(5, 2);
						// Nothing is added when Result is not Правильный, so a failed read leaves
						// no value.
						AddValueToRead(s);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "Category::Computing() error: " + ex.Message);
			}
		}

		public override void Read()
		{
			// One read is expected for the single packet queued below.
			CountIsReading = 1;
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
			AddPacs(DefaultPack);
			CountWriteCommands += 1;
		}
	}
}
