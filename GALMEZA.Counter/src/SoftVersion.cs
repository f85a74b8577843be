/*
 * Formats the 8-character software version found at reply offset 6 as groups of two, three and
 * three digits joined by dots. An incorrect reply adds nothing.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Класс для описания версии ПО
	/// </summary>
	public class SoftVersion : Field
	{
		/// <summary>
		/// Полученное значения из датчика
		/// </summary>
		public override void Computing()
		{
			base.Computing();
			try
			{
				if (EnableRead)
				{
					if (Result == StatesResult.Правильный)
					{
						string s = Answer.Substring(6, 8);
						// For example, "01234567" becomes "01.234.567".
						AddValueToRead(s.Substring(0, 2) + "." + s.Substring(2, 3) + "." + s.Substring(5, 3));
					}
				}
			}
			catch (Exception ex)
			{
				// A reply too short for the slice is only logged here.
				Log.Message(LogLevel.Error, "SoftVersion::Computing() error: " + ex.Message);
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
			AddPacs(DefaultPack);
			CountWriteCommands += 1;
		}

	}
}
