/*
 * Decodes received InSim packets: each IS_ class's internal constructor takes the whole byte array
 * from InSimInterface.Dispatch, lets Packet read the three header bytes, then copies the fields it
 * needs into its own members. Text fields go through GetText, which stops at the first zero, and
 * 16-bit values through GetWord, which reads the low byte first. Only the listed fields are
 * decoded, and every other byte of a packet is dropped.
 */
using System.Text;
using LFS_External.InSim.Flags;

namespace LFS_External.InSim.Packets
{
	/// <summary>
	/// The header every packet starts with: Size (the whole packet in bytes), Type and ReqI. Each
	/// IS_ class below adds byte 3 under its InSim name and the fields the programs read, decoded
	/// from the bytes as received.
	/// </summary>
	public abstract class Packet
	{
		public readonly byte Size;
		public readonly byte Type;
		public readonly byte ReqI;

		/// <summary>
		/// A byte array shorter than the highest offset a constructor reads throws
		/// IndexOutOfRangeException there, before any event is raised.
		/// </summary>
		internal Packet(byte[] data)
		{
			Size = data[0];
			Type = data[1];
			ReqI = data[2];
		}

		/// <summary>
		/// A fixed, zero-padded text field: its bytes up to the first zero.
		/// </summary>
		internal static string GetText(byte[] data, int offset, int length)
		{
			// Stops at the first zero, at length bytes, or at the array's end, whichever comes
			// first; for bytes 'A','B',0,'C' with length 4 the result is "AB", and a field with no
			// zero gives all length bytes. ASCII decoding turns bytes above 127 into '?'.
			int end = offset;
			while (end < offset + length && end < data.Length && data[end] != 0)
				end++;
			return Encoding.ASCII.GetString(data, offset, end - offset);
		}

		internal static ushort GetWord(byte[] data, int offset)
		{
			// Low byte first: bytes 0x34 then 0x12 give 0x1234.
			return (ushort)(data[offset] | data[offset + 1] << 8);
		}
	}

	public class IS_NCN : Packet
	{
		public readonly byte UCID;
		public readonly string UName;
		public readonly string PName;
		public readonly byte Admin;
		public readonly byte Flags;
		/// <summary>
		/// Byte 53, between Admin and Flags, is not read.
		/// </summary>
		internal IS_NCN(byte[] data) : base(data)
		{
			UCID = data[3];
			UName = GetText(data, 4, 24);
			PName = GetText(data, 28, 24);
			Admin = data[52];
			Flags = data[54];
		}
	}

	public class IS_CNL : Packet
	{
		public readonly byte UCID;
		internal IS_CNL(byte[] data) : base(data) { UCID = data[3]; }
	}

	public class IS_CPR : Packet
	{
		public readonly byte UCID;
		public readonly string PName;
		public readonly string Plate;
		internal IS_CPR(byte[] data) : base(data)
		{
			UCID = data[3];
			PName = GetText(data, 4, 24);
			// The plate field is 8 bytes and may hold no zero, which GetText handles by stopping
			// at the length.
			Plate = GetText(data, 28, 8);
		}
	}

	public class IS_NPL : Packet
	{
		public readonly byte PLID;
		public readonly byte UCID;
		public readonly byte PType;
		public readonly ushort Flags;
		public readonly string PName;
		public readonly string Plate;
		public readonly string CName;
		public readonly string SName;
		public readonly byte Tyre_FL;
		public readonly byte Tyre_FR;
		public readonly byte Tyre_RL;
		public readonly byte Tyre_RR;
		public readonly byte H_Mass;
		public readonly byte Pass;
		internal IS_NPL(byte[] data) : base(data)
		{
			PLID = data[3];
			UCID = data[4];
			PType = data[5];
			// Flags spans bytes 6 and 7; later, bytes 65 and 66, between H_Mass and Pass, are not
			// read.
			Flags = GetWord(data, 6);
			PName = GetText(data, 8, 24);
			Plate = GetText(data, 32, 8);
			// A car name of exactly 4 characters fills the field with no zero, and GetText still
			// ends it at 4.
			CName = GetText(data, 40, 4);
			SName = GetText(data, 44, 16);
			Tyre_FL = data[60];
			Tyre_FR = data[61];
			Tyre_RL = data[62];
			Tyre_RR = data[63];
			H_Mass = data[64];
			Pass = data[67];
		}
	}

	public class IS_PLL : Packet
	{
		public readonly byte PLID;
		internal IS_PLL(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_TOC : Packet
	{
		public readonly byte PLID;
		public readonly byte OldUCID;
		public readonly byte NewUCID;
		internal IS_TOC(byte[] data) : base(data)
		{
			PLID = data[3];
			OldUCID = data[4];
			NewUCID = data[5];
		}
	}

	public class IS_STA : Packet
	{
		public readonly byte Zero;
		public readonly StateFlags Flags;
		public readonly byte NumP;
		public readonly byte NumConns;
		public readonly byte NumFinished;
		public readonly byte RaceInProg;
		public readonly byte QualMins;
		public readonly byte RaceLaps;
		public readonly string Track;
		public readonly byte Weather;
		public readonly byte Wind;
		internal IS_STA(byte[] data) : base(data)
		{
			Zero = data[3];
			// Bytes 4 to 7 are not read; Flags is the word at bytes 8 and 9, cast straight to
			// StateFlags, so unnamed bits remain.
			Flags = (StateFlags)GetWord(data, 8);
			NumP = data[12];
			NumConns = data[13];
			NumFinished = data[14];
			RaceInProg = data[15];
			QualMins = data[16];
			RaceLaps = data[17];
			// Track is read from 6 bytes at offset 20, after two unread bytes at 18 and 19.
			Track = GetText(data, 20, 6);
			Weather = data[26];
			Wind = data[27];
		}
	}

	/// <summary>
	/// Msg is the whole line as the host shows it; the typed text begins at TextStart.
	/// </summary>
	public class IS_MSO : Packet
	{
		public readonly byte Zero;
		public readonly byte UCID;
		public readonly byte TextStart;
		public readonly string Msg;
		internal IS_MSO(byte[] data) : base(data)
		{
			Zero = data[3];
			UCID = data[4];
			// Bytes 5 and 6 are not read.
			TextStart = data[7];
			// GetText also stops at the packet's end, so a shorter MSO gives a shorter Msg. For
			// the line "Bob : hello" with TextStart 6, Msg.Substring(6) is "hello".
			Msg = GetText(data, 8, 128);
		}
	}

	/// <summary>
	/// ReqI is the ReqI of the button that was clicked.
	/// </summary>
	public class IS_BTC : Packet
	{
		public readonly byte UCID;
		public byte ClickID;
		internal IS_BTC(byte[] data) : base(data)
		{
			UCID = data[3];
			ClickID = data[4];
		}
	}

	/// <summary>
	/// The text typed into a type-in button; ReqI is that button's ReqI.
	/// </summary>
	public class IS_BTT : Packet
	{
		public readonly byte UCID;
		public readonly byte ClickID;
		public string Text;
		internal IS_BTT(byte[] data) : base(data)
		{
			UCID = data[3];
			ClickID = data[4];
			// Up to 96 bytes from offset 8, cut short at the first zero or at the packet's end.
			Text = GetText(data, 8, 96);
		}
	}

	public class IS_BFN : Packet
	{
		public readonly byte SubT;
		public readonly byte UCID;
		internal IS_BFN(byte[] data) : base(data)
		{
			// SubT stays a raw byte; cast it to BtnFunc to compare, e.g. 2 is BFN_USER_CLEAR and 3
			// is BFN_REQUEST.
			SubT = data[3];
			UCID = data[4];
		}
	}

	public class IS_VER : Packet
	{
		public readonly byte Zero;
		/// <summary>
		/// IS_VER and the classes down to IS_AXI keep only byte 3, named Zero; the rest of each
		/// packet is not decoded.
		/// </summary>
		internal IS_VER(byte[] data) : base(data) { Zero = data[3]; }
	}

	public class IS_CPP : Packet
	{
		public readonly byte Zero;
		internal IS_CPP(byte[] data) : base(data) { Zero = data[3]; }
	}

	public class IS_ISM : Packet
	{
		public readonly byte Zero;
		internal IS_ISM(byte[] data) : base(data) { Zero = data[3]; }
	}

	public class IS_III : Packet
	{
		public readonly byte Zero;
		internal IS_III(byte[] data) : base(data) { Zero = data[3]; }
	}

	public class IS_VTN : Packet
	{
		public readonly byte Zero;
		internal IS_VTN(byte[] data) : base(data) { Zero = data[3]; }
	}

	public class IS_RST : Packet
	{
		public readonly byte Zero;
		internal IS_RST(byte[] data) : base(data) { Zero = data[3]; }
	}

	public class IS_AXI : Packet
	{
		public readonly byte Zero;
		internal IS_AXI(byte[] data) : base(data) { Zero = data[3]; }
	}

	public class IS_PLP : Packet
	{
		public readonly byte PLID;
		/// <summary>
		/// IS_PLP through IS_AXO keep only byte 3 as PLID, and any further fields of those packets
		/// are dropped.
		/// </summary>
		internal IS_PLP(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_LAP : Packet
	{
		public readonly byte PLID;
		internal IS_LAP(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_SPX : Packet
	{
		public readonly byte PLID;
		internal IS_SPX(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_PIT : Packet
	{
		public readonly byte PLID;
		internal IS_PIT(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_PSF : Packet
	{
		public readonly byte PLID;
		internal IS_PSF(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_PLA : Packet
	{
		public readonly byte PLID;
		internal IS_PLA(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_CCH : Packet
	{
		public readonly byte PLID;
		internal IS_CCH(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_PEN : Packet
	{
		public readonly byte PLID;
		internal IS_PEN(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_FLG : Packet
	{
		public readonly byte PLID;
		internal IS_FLG(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_PFL : Packet
	{
		public readonly byte PLID;
		internal IS_PFL(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_FIN : Packet
	{
		public readonly byte PLID;
		internal IS_FIN(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_RES : Packet
	{
		public readonly byte PLID;
		internal IS_RES(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_CRS : Packet
	{
		public readonly byte PLID;
		internal IS_CRS(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_AXO : Packet
	{
		public readonly byte PLID;
		internal IS_AXO(byte[] data) : base(data) { PLID = data[3]; }
	}

	public class IS_REO : Packet
	{
		public readonly byte NumP;
		/// <summary>
		/// In IS_REO, IS_NLP and IS_MCI byte 3 is a count, not an ID; the per-player or per-car
		/// records after the header are not parsed.
		/// </summary>
		internal IS_REO(byte[] data) : base(data) { NumP = data[3]; }
	}

	public class IS_NLP : Packet
	{
		public readonly byte NumP;
		internal IS_NLP(byte[] data) : base(data) { NumP = data[3]; }
	}

	public class IS_MCI : Packet
	{
		public readonly byte NumC;
		internal IS_MCI(byte[] data) : base(data) { NumC = data[3]; }
	}
}
