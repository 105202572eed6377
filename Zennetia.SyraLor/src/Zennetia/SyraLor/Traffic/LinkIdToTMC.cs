/*
 * Maps link ids to TMC codes through the BTree index and packs TMC strings into 32-bit values and
 * back. From the top bit down, the layout is 2 bits of sign direction, 4 of region, 7 of code, 2
 * of sub-direction and 17 of extra digits.
 */
namespace Zennetia.SyraLor.Traffic
{
	using System;
	using System.Text;
	using System.Globalization;
	using System.Collections.Generic;
	using Zennetia.SyraLor.Indexes;
	using Zennetia.SyraLor.Internal;
   
   
	public class LinkIdToTMC
	{
		delegate string TmcNameFormatter (uint tmc);
		BTree btree;

		public LinkIdToTMC()
		{
			string path = "tmcInfo.gbd";
			btree = new BTree(path);
		}

		public string[] GetTMCForLink(ulong link_id)
		{
			return GetTMCForLink (link_id, new TmcNameFormatter (UnPackTMC));
		}

		private string[] GetTMCForLink(ulong link_id,TmcNameFormatter interpreter)
		{
			QueryState visitor = new QueryState();
			visitor.Formatter = interpreter;
			SyraLorLicense.RequireTraffic();
			visitor.Results = new List<string>();
			btree.Query(link_id,new BTreeResult(visitor.AddResults),null);
			return visitor.Results.ToArray();
		}
		sealed class QueryState
		{
			public TmcNameFormatter Formatter;
			public List<string> Results;
			internal unsafe void AddResults(IntPtr index,IntPtr data,object state)
			{
				uint *uint_data = (uint *)(data.ToPointer());
				// Each record is a run of uints. While bit 16 is set, the value minus 65536 is a
				// TMC and another value follows; the first value with bit 16 clear ends the run
				// and is used whole. Example: 0x10005 then 7 yields 5 and 7, each passed through
				// the formatter.
				while((*uint_data >> 16 & 1) == 1)
				{
					uint packedTmc = (*uint_data) - 65536;
					uint_data++;
					string rs = packedTmc.ToString();
					if(Formatter != null)
						rs = (string)Formatter(packedTmc);
					Results.Add(rs);
				}
				string result =  (*uint_data).ToString();
				if(Formatter != null)
					result = (string)Formatter(*uint_data);
				Results.Add(result);
			}
		}

		public static string UnPackTMC(uint packed)
		{
			StringBuilder sb = new StringBuilder();
			uint direction = (packed >> 30) & 0x3;
			uint region = (packed >> 26) & 0xf;
			uint code = (packed >> 19) & 0x7f;
			byte subdir = (byte)((packed >> 17) & 0x3);
			uint extra = packed & 0x1ffff;
			if(direction == 1)
				sb.Append("-");
			else if(direction == 2)
				sb.Append("+");
			sb.Append(region.ToString("x"));
			sb.Append(code.ToString("d2"));
			switch(subdir)
			{
				case 0:
					sb.Append("+");
					break;
				case 1:
					sb.Append("-");
					break;
				case 2:
					sb.Append("P");
					break;
				case 3:
					sb.Append("N");
					break;
			}
			sb.Append(extra.ToString("d5"));
			return sb.ToString();
		}

		public static uint PackTMC(string tmccode)
		{
			uint packed = 0x0;
			int dirshift = 0;
			// A leading '+' sets bit 31 and a leading '-' sets bit 30, shifting every later field
			// one character to the right.
			if(tmccode[0] == '+')
			{
				dirshift = 1;
				packed |= 0x80000000;
			}
			else if(tmccode[0] == '-')
			{
				dirshift = 1;
				packed |= 0x40000000;
			}
			// Example: "107P04321" gives region hex 1, code 07, sub-direction P = 2 and extra
			// 4321. So packed = (1<<26)+(7<<19)+(2<<17)+4321 = 71045345, which UnPackTMC turns
			// back into "107P04321".
			ushort region = ushort.Parse(tmccode.Substring(0 + dirshift,1),NumberStyles.AllowHexSpecifier);
			ushort code = ushort.Parse(tmccode.Substring(1 + dirshift,2));
			byte subdir = 0x0;
			switch(tmccode.ToUpper()[3 + dirshift])
			{
				case '+':
					subdir = 0x0;
					break;
				case '-':
					subdir = 0x1;
					break;
				case 'P':
					subdir = 0x2;
					break;
				case 'N':
					subdir = 0x3;
					break;
				default:
					throw (new Exception("TMC Code Format incompatible!"));
			}
			uint extra = uint.Parse(tmccode.Substring(4 + dirshift,5));
			packed += (uint)region << 26;
			packed += (uint)code << 19;
			packed += (uint)subdir << 17;
			packed += extra;
			return packed;
		}

		public static uint ReverseTMCCode(uint orgTMC)
		{
			uint direction = (orgTMC >> 30) & 0x3;
			uint newdirection = 0;
			// Swaps the two sign directions 1 and 2; direction 0 stays 0 and direction 3 becomes
			// 0, while the lower 30 bits are kept.
			if(direction == 1)
				newdirection = 2;
			else if(direction == 2)
				newdirection = 1;
			uint newTMC = orgTMC;
			newTMC &= 0x3fffffff;
			newTMC |= (newdirection << 30);
			return newTMC;
		}
	}
}
