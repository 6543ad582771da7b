using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LFS_External.InSim.Enums;
using LFS_External.InSim.Flags;
using LFS_External.InSim.Packets;

namespace LFS_External.InSim
{
	/// <summary>
	/// One TCP connection to the host's InSim port. Connect sends IS_ISI, then a background thread
	/// reads every packet and raises its event on Events, so the handlers run on that thread. The
	/// thread ends when the host closes the connection.
	/// </summary>
	public class InSimInterface
	{
		private readonly ConnectionSettings settings;
		private NetworkStream stream;
		private readonly object sendLock = new object();

		public InSimInterface(ConnectionSettings settings)
		{
			this.settings = settings;
		}

		public void Connect()
		{
			stream = new TcpClient(settings.Host, settings.Port).GetStream();
			byte[] isi = Header(44, 1, 0, 0);
			PutWord(isi, 4, settings.UDPPort);
			PutWord(isi, 6, (ushort)settings.Flags);
			isi[9] = (byte)settings.Prefix;
			PutWord(isi, 10, settings.Interval);
			PutText(isi, 12, 15, settings.AdminPass);
			PutText(isi, 28, 15, settings.Name);
			Send(isi);
			Thread receiver = new Thread(Receive);
			receiver.IsBackground = true;
			receiver.Start();
		}

		#region Sending

		public void Send_TINY(Tiny subT, byte reqI)
		{
			Send(Header(4, 3, reqI, (byte)subT));
		}

		/// <summary>
		/// The text is cut to 63 characters, so the last byte of the field stays zero.
		/// </summary>
		public void Send_MTC_MessageToConnection(string msg, byte UCID, byte PLID)
		{
			byte[] mtc = Header(72, 14, 0, 0);
			mtc[4] = UCID;
			mtc[5] = PLID;
			PutText(mtc, 8, 63, msg);
			Send(mtc);
		}

		public void Send_BFN_DeleteButton(BtnFunc subT, byte clickID, byte UCID)
		{
			byte[] bfn = Header(8, 42, 0, (byte)subT);
			bfn[4] = UCID;
			bfn[5] = clickID;
			Send(bfn);
		}

		public void Send_BTN_CreateButton(string text, ButtonStyles style, byte H, byte W, byte T, byte L, byte clickID, byte UCID, byte reqI, bool always)
		{
			SendButton(text, style, H, W, T, L, 0, clickID, UCID, reqI, always);
		}

		/// <summary>
		/// A type-in button: the caption titles the dialog in which the user types at most typeIn
		/// characters.
		/// </summary>
		public void Send_BTN_CreateButton(string text, string caption, ButtonStyles style, byte H, byte W, byte T, byte L, byte typeIn, byte clickID, byte UCID, byte reqI, bool always)
		{
			SendButton("\0" + caption + "\0" + text, style, H, W, T, L, typeIn, clickID, UCID, reqI, always);
		}

		/// <summary>
		/// The text takes at most 240 bytes and is padded with zeros to a multiple of 4.
		/// </summary>
		private void SendButton(string text, ButtonStyles style, byte H, byte W, byte T, byte L, byte typeIn, byte clickID, byte UCID, byte reqI, bool always)
		{
			int length = Math.Min(Encoding.ASCII.GetByteCount(text), 240);
			byte[] btn = Header((byte)(12 + (length + 3) / 4 * 4), 45, reqI, UCID);
			btn[4] = clickID;
			btn[5] = (byte)(always ? 128 : 0);
			btn[6] = (byte)style;
			btn[7] = typeIn;
			btn[8] = L;
			btn[9] = T;
			btn[10] = W;
			btn[11] = H;
			PutText(btn, 12, length, text);
			Send(btn);
		}

		private static byte[] Header(byte size, byte type, byte reqI, byte byte3)
		{
			byte[] packet = new byte[size];
			packet[0] = size;
			packet[1] = type;
			packet[2] = reqI;
			packet[3] = byte3;
			return packet;
		}

		private static void PutWord(byte[] packet, int offset, ushort value)
		{
			packet[offset] = (byte)value;
			packet[offset + 1] = (byte)(value >> 8);
		}

		/// <summary>
		/// Writes at most length bytes of the text; the rest of the field stays zero.
		/// </summary>
		private static void PutText(byte[] packet, int offset, int length, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text ?? "");
			Array.Copy(bytes, 0, packet, offset, Math.Min(bytes.Length, length));
		}

		private void Send(byte[] packet)
		{
			lock (sendLock)
				stream.Write(packet, 0, packet.Length);
		}

		#endregion

		#region Receiving

		private void Receive()
		{
			try
			{
				byte[] packet;
				while ((packet = ReadPacket()) != null)
					Dispatch(packet);
			}
			catch (IOException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Reads one whole packet, its size taken from its first byte; null once the host has
		/// closed the connection.
		/// </summary>
		private byte[] ReadPacket()
		{
			int size = stream.ReadByte();
			if (size < 0)
				return null;
			byte[] packet = new byte[size];
			packet[0] = (byte)size;
			for (int read = 1, n; read < size; read += n)
			{
				n = stream.Read(packet, read, size - read);
				if (n == 0)
					return null;
			}
			return packet;
		}

		private void Dispatch(byte[] p)
		{
			switch (p[1])
			{
				case 2: Events.CallEventVER(new IS_VER(p)); break;
				case 3: DispatchTiny((Tiny)p[3]); break;
				case 4: DispatchSmall(p); break;
				case 5: Events.CallEventSTA(new IS_STA(p)); break;
				case 9: Events.CallEventCPP(new IS_CPP(p)); break;
				case 10: Events.CallEventISM(new IS_ISM(p)); break;
				case 11: Events.CallEventMSO(new IS_MSO(p)); break;
				case 12: Events.CallEventIII(new IS_III(p)); break;
				case 16: Events.CallEventVTN(new IS_VTN(p)); break;
				case 17: Events.CallEventRST(new IS_RST(p)); break;
				case 18: Events.CallEventNCN(new IS_NCN(p)); break;
				case 19: Events.CallEventCNL(new IS_CNL(p)); break;
				case 20: Events.CallEventCPR(new IS_CPR(p)); break;
				case 21: Events.CallEventNPL(new IS_NPL(p)); break;
				case 22: Events.CallEventPLP(new IS_PLP(p)); break;
				case 23: Events.CallEventPLL(new IS_PLL(p)); break;
				case 24: Events.CallEventLAP(new IS_LAP(p)); break;
				case 25: Events.CallEventSPX(new IS_SPX(p)); break;
				case 26: Events.CallEventPIT(new IS_PIT(p)); break;
				case 27: Events.CallEventPSF(new IS_PSF(p)); break;
				case 28: Events.CallEventPLA(new IS_PLA(p)); break;
				case 29: Events.CallEventCCH(new IS_CCH(p)); break;
				case 30: Events.CallEventPEN(new IS_PEN(p)); break;
				case 31: Events.CallEventTOC(new IS_TOC(p)); break;
				case 32: Events.CallEventFLG(new IS_FLG(p)); break;
				case 33: Events.CallEventPFL(new IS_PFL(p)); break;
				case 34: Events.CallEventFIN(new IS_FIN(p)); break;
				case 35: Events.CallEventRES(new IS_RES(p)); break;
				case 36: Events.CallEventREO(new IS_REO(p)); break;
				case 37: Events.CallEventNLP(new IS_NLP(p)); break;
				case 38: Events.CallEventMCI(new IS_MCI(p)); break;
				case 41: Events.CallEventCRS(new IS_CRS(p)); break;
				case 42: Events.CallEventBFN(new IS_BFN(p)); break;
				case 43: Events.CallEventAXI(new IS_AXI(p)); break;
				case 44: Events.CallEventAXO(new IS_AXO(p)); break;
				case 46: Events.CallEventBTC(new IS_BTC(p)); break;
				case 47: Events.CallEventBTT(new IS_BTT(p)); break;
			}
		}

		/// <summary>
		/// TINY_NONE is the host's keep-alive and gets a TINY_NONE back.
		/// </summary>
		private void DispatchTiny(Tiny subT)
		{
			switch (subT)
			{
				case Tiny.TINY_NONE: Send_TINY(Tiny.TINY_NONE, 0); break;
				case Tiny.TINY_REPLY: Events.CallEventREPLY(); break;
				case Tiny.TINY_VTC: Events.CallEventVTC(); break;
				case Tiny.TINY_MPE: Events.CallEventMPE(); break;
				case Tiny.TINY_REN: Events.CallEventREN(); break;
				case Tiny.TINY_CLR: Events.CallEventCLR(); break;
				case Tiny.TINY_AXC: Events.CallEventAXC(); break;
			}
		}

		/// <summary>
		/// SMALL_VTA (3) carries the vote action, SMALL_RTP (6) the race time, both in UVal.
		/// </summary>
		private void DispatchSmall(byte[] p)
		{
			uint uval = (uint)(p[4] | p[5] << 8 | p[6] << 16 | p[7] << 24);
			if (p[3] == 3)
				Events.CallEventVTA((byte)uval);
			else if (p[3] == 6)
				Events.CallEventRTP(uval);
		}

		#endregion
	}
}
