/*
 * Echoes the raw reply as the read value. On write, it queues one packet for each of the last 24
 * months, each carrying that month as MMYY.
 */
using System;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	public class FixingEnergy : Field
	{
		private System.DateTime dt;

		public override void Computing()
		{
			base.Computing();
			if (EnableRead)
			{
				if (Result == StatesResult.Правильный)
				{
					AddValueToRead(Answer);
				}
			}
		}

		public override void Write(string data)
		{
			base.Write(data);
			dt = DateTime.Now;
			// Starting 23 months back and stepping one month per pass covers 24 months ending with
			// the current one; in March 2024 the packets run from "0422" to "0324".
			dt = dt.AddMonths(-23);
			int curYear = dt.Year - 2000;
			int curMonth = dt.Month;
			for (int i = 1; i < 25; i++)
			{
				Packet pack = new Packet(DefaultPack);
				pack.EnableWrite = true;
				pack.Data = curMonth.ToString("00") + curYear.ToString("00");
				AddPacs(pack);
				dt = dt.AddMonths(1);
				curYear = dt.Year - 2000;
				curMonth = dt.Month;
			}
		}

		public override void Read()
		{
			base.Read();
			AddPacs(DefaultPack);
		}

		public override void WriteGroup(string data)
		{
			base.WriteGroup(data);
			AddPacs(DefaultPack);
			CountWriteCommands += 1;
		}
	}
}
