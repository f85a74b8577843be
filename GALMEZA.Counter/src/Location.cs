/*
 * Reads the 20-character installation text at reply offset 6 and stores it as the value. Write and
 * group write queue the default packet and count one command each.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Класс для описания объекта установки
	/// </summary>
	public class Location : Field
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
						string s = Answer.Substring(6, 20);
						AddValueToRead(s);
					}
				}
			}
			catch (Exception ex)
			{
				// An incorrect reply adds no value at all, and a reply too short for the slice
				// only logs the Substring error.
				Log.Message(LogLevel.Error, "Location::Computing() error: " + ex.Message);
			}
		}

		public override void Read()
		{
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
