using System;
using System.Collections.Generic;
using System.Text;
using static GALMEZA.NetKernel;

namespace GALMEZA.Counter
{
	/// <summary>
	/// Reads energy values; for ART meters five packets are sent, one per data index 0 to 4, and
	/// each reply adds one ItemIndication to ListResult.
	/// </summary>
	public class Indication : Field
	{
		public string DeltaTime
		{
			get
			{
				return deltaTime;
			}
			set
			{
				deltaTime = value;
			}
		}

		public List<ItemIndication> ListResult
		{
			get
			{
				return listResult;
			}
		}

		public override void Computing()
		{
			base.Computing();
			try
			{
				if (EnableRead)
				{
					ItemIndication ii = new ItemIndication(Result);
					if (Result == StatesResult.Правильный)
					{
						// Пример для 3ТА: STX Add Тип Сер. № Tneg.Tneg Tyy.tt.mm Tgg:nn:cc P(0)0.00 P(1)0.00 P(2)0.00 P(3)0.00 P(4)0.00  Qt 0.00 Qt 1 0.00 Qt 2 0.00 Qt 3 0.00 Qt 4 0.00 Kw1-0 0.00 Kw2-0 0.00  Qx-0 0.00 Qi-0 0.00 Qr-0 0.00 Qc- 0 0.00 Kw1- 1 0.00 Kw2- 1 0.00  Qx- 1 0.00 Qi- 1 0.00 Qr- 1 0.00 Qc- 1 0.00 Kw1- 2 0.00 Kw2- 2 0.00  Qx- 2 0.00 Qi- 2 0.00 Qr- 2 0.00 Qc- 2 0.00 Kw1- 3 0.00 Kw2- 3 0.00  Qx- 3 0.00 Qi- 3 0.00 Qr- 3 0.00 Qc- 3 0.00 Kw1- 4 0.00 Kw2- 4 0.00  Qx- 4 0.00 Qi- 4 0.00 Qr- 4 0.00 Qc- 4 0.00 tcalibr 000 CRC ETX
						string val = null;
						// ART replies carry a 5-character value at offset 6; other replies carry a
						// 13-character block at offset 5.
						if (IsART())
						{
							val = Answer.Substring(6, 5);
						}
						else
						{
							// The 13-character block holds 8 value characters, then a 2-character
							// time delta, then 3 more value characters; the delta is cut out and
							// the two value parts are joined into 11 characters.
							string s1 = Answer.Substring(5, 13);
							val = s1.Substring(0, 8) + s1.Substring(10, 3);
							deltaTime = s1.Substring(8, 2);
						}
						AddValueToRead(val);
						ii.Convert(val);
					}
					else
					{
						AddValueToRead(ResultToString(Result));
					}
					// An item is added even on failure, so ListResult keeps one entry per packet
					// sent.
					listResult.Add(ii);
				}
			}
			catch (Exception ex)
			{
				Log.Message(LogLevel.Error, "Indication::Computing() error: " + ex.Message);
			}
		}

		public override void Read()
		{
			base.Read();
			// Cleared before queuing so results from an earlier read are not mixed with this one.
			listResult.Clear();
			CountIsReading = 0;
			if (IsART())
			{
				for (int i = 0; i < 5; i++)
				{
					Packet pack = new Packet(DefaultPack);
					pack.EnableRead = true;
					pack.Data = i.ToString();
					AddPacs(pack);
					CountIsReading += 1;
				}
			}
			else
			{
				AddPacs(DefaultPack);
				CountIsReading += 1;
			}
		}

		public override void Write(string data)
		{
			base.Write(data);
			CountWriteCommands = 0;
            // One packet per value in ListValueWrite, so CountWrite must not exceed that list's
            // size.
            for (int i=0; i<CountWrite; i++ )
            {
                Packet pack = new Packet(DefaultPack);
                pack.EnableWrite = true;
                pack.Data = ListValueWrite[i];
                AddPacs(pack);
                CountWriteCommands += 1;
            }
            
		}

		public override void WriteGroup(string data)
		{
			base.WriteGroup(data);
            // CountWriteCommands is not reset here, unlike Write, so it keeps counting from its
            // previous value.
            for (int i = 0; i < CountWrite; i++)
            {
                Packet pack = new Packet(DefaultPack);
                pack.EnableWriteGroup = true;
                pack.Data = ListValueWrite[i];
                AddPacs(pack);
                CountWriteCommands += 1;
            }
		}

		private string deltaTime = "00";
		private List<ItemIndication> listResult = new List<ItemIndication>();
	}
}
