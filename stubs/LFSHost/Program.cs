// STAND-IN, not the real thing: a plain stand-in for an LFS host's InSim TCP port, so that
// LFSMail and the LFS External Client can run on this machine. It is no game server: it listens
// on 127.0.0.1 (port: first argument, default 29999), takes one client, prints each packet the
// client sends as one line, and sends one packet for each line typed on its standard input:
//
//   NCN ucid uname pname [admin] [flags] [reqi]      a connection (reqi 0: a new one)
//   CNL ucid [reason]                                 a connection left
//   CPR ucid pname plate                              a connection renamed
//   NPL plid ucid pname car [ptype] [plate] [skin]    a player joined the race
//   PLL plid                                          a player went to spectate
//   TOC plid olducid newucid                          a player's car taken over
//   STA raceinprog racelaps qualmins [nump] [numconns] [track]   the host's state
//   MSO ucid name text...                             a chat line "name : text"
//   BTC ucid reqi clickid                             a button clicked
//   BTT ucid reqi clickid text...                     text typed into a button
//   BFN user_clear|request ucid                       Shift+I pressed
//   TINY none|reply|vtc|mpe|ren|clr|axc [reqi]        a TINY packet
//   SMALL rtp|vta uval                                a SMALL packet
//   type [byte3]                                      a header-only packet of that type number
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LFS_External.InSim.Enums;
using LFS_External.InSim.Flags;

namespace LFSHost
{
    public static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 29999;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("LFS host stand-in listening on 127.0.0.1:" + port);
            NetworkStream stream = listener.AcceptTcpClient().GetStream();
            Console.WriteLine("client connected");
            Thread reader = new Thread(() =>
            {
                byte[] packet;
                while ((packet = Read(stream)) != null)
                    Console.WriteLine(Describe(packet));
                Console.WriteLine("client disconnected");
                Environment.Exit(0);
            });
            reader.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                byte[] packet = Parse(line);
                if (packet == null)
                    Console.WriteLine("not understood: " + line);
                else
                    stream.Write(packet, 0, packet.Length);
            }
        }

        /// <summary>
        /// Reads one packet, its size taken from its first byte; null when the stream has ended.
        /// </summary>
        public static byte[] Read(Stream stream)
        {
            int size = stream.ReadByte();
            if (size <= 0)
                return null;
            byte[] packet = new byte[size];
            packet[0] = (byte)size;
            for (int read = 1, n; read < size; read += n)
                if ((n = stream.Read(packet, read, size - read)) == 0)
                    return null;
            return packet;
        }

        /// <summary>
        /// One readable line for a packet that a client sends.
        /// </summary>
        public static string Describe(byte[] p)
        {
            switch (p[1])
            {
                case 1:
                    return "ISI admin=" + Text(p, 12, 16) + " prefix=" + (p[9] == 0 ? "" : ((char)p[9]).ToString()) + " name=" + Text(p, 28, 16) +
                           " flags=" + (InSimFlags)(p[6] | p[7] << 8) + " udpport=" + (p[4] | p[5] << 8) + " interval=" + (p[10] | p[11] << 8);
                case 3:
                    return "TINY " + (Tiny)p[3] + " reqi=" + p[2];
                case 14:
                    return "MTC ucid=" + p[4] + " plid=" + p[5] + " text=" + Text(p, 8, 64);
                case 42:
                    return "BFN " + (BtnFunc)p[3] + " ucid=" + p[4] + " clickid=" + p[5];
                case 45:
                    string text = Text(p, 12, p.Length - 12), caption = "";
                    if (p.Length > 12 && p[12] == 0)
                    {
                        caption = Text(p, 13, p.Length - 13);
                        text = Text(p, 14 + caption.Length, p.Length - 14 - caption.Length);
                    }
                    return "BTN ucid=" + p[3] + " reqi=" + p[2] + " clickid=" + p[4] + " inst=" + p[5] + " style=" + (ButtonStyles)p[6] +
                           " typein=" + p[7] + " l=" + p[8] + " t=" + p[9] + " w=" + p[10] + " h=" + p[11] + " caption=" + caption + " text=" + text;
                default:
                    return "type=" + p[1] + " size=" + p[0] + " reqi=" + p[2] + " byte3=" + p[3];
            }
        }

        /// <summary>
        /// The packet for one typed line, or null when the line is not understood.
        /// </summary>
        public static byte[] Parse(string line)
        {
            string[] w = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return null;
            try
            {
                byte[] p;
                switch (w[0].ToUpper())
                {
                    case "NCN":
                        p = New(56, 18, Arg(w, 6), Arg(w, 1));
                        Put(p, 4, w[2], 24);
                        Put(p, 28, w[3], 24);
                        p[52] = Arg(w, 4);
                        p[54] = Arg(w, 5);
                        return p;
                    case "CNL":
                        p = New(8, 19, 0, Arg(w, 1));
                        p[4] = Arg(w, 2);
                        return p;
                    case "CPR":
                        p = New(36, 20, 0, Arg(w, 1));
                        Put(p, 4, w[2], 24);
                        Put(p, 28, w[3], 8);
                        return p;
                    case "NPL":
                        p = New(76, 21, 0, Arg(w, 1));
                        p[4] = Arg(w, 2);
                        Put(p, 8, w[3], 24);
                        Put(p, 40, w[4], 4);
                        p[5] = Arg(w, 5);
                        Put(p, 32, w.Length > 6 ? w[6] : "", 8);
                        Put(p, 44, w.Length > 7 ? w[7] : "", 16);
                        return p;
                    case "PLL":
                        return New(4, 23, 0, Arg(w, 1));
                    case "TOC":
                        p = New(8, 31, 0, Arg(w, 1));
                        p[4] = Arg(w, 2);
                        p[5] = Arg(w, 3);
                        return p;
                    case "STA":
                        p = New(28, 5, 0, 0);
                        p[15] = Arg(w, 1);
                        p[17] = Arg(w, 2);
                        p[16] = Arg(w, 3);
                        p[12] = Arg(w, 4);
                        p[13] = Arg(w, 5);
                        Put(p, 20, w.Length > 6 ? w[6] : "", 6);
                        return p;
                    case "MSO":
                        string prefix = w[2] + " : ";
                        p = New(136, 11, 0, 0);
                        p[4] = Arg(w, 1);
                        p[6] = 1;
                        p[7] = (byte)prefix.Length;
                        Put(p, 8, prefix + Rest(line, 3), 127);
                        return p;
                    case "BTC":
                        p = New(8, 46, Arg(w, 2), Arg(w, 1));
                        p[4] = Arg(w, 3);
                        return p;
                    case "BTT":
                        p = New(104, 47, Arg(w, 2), Arg(w, 1));
                        p[4] = Arg(w, 3);
                        Put(p, 8, Rest(line, 4), 95);
                        return p;
                    case "BFN":
                        p = New(8, 42, 0, (byte)(BtnFunc)Enum.Parse(typeof(BtnFunc), "BFN_" + w[1], true));
                        p[4] = Arg(w, 2);
                        return p;
                    case "TINY":
                        return New(4, 3, Arg(w, 2), (byte)(Tiny)Enum.Parse(typeof(Tiny), "TINY_" + w[1], true));
                    case "SMALL":
                        p = New(8, 4, 0, (byte)(w[1].ToUpper() == "VTA" ? 3 : w[1].ToUpper() == "RTP" ? 6 : int.Parse(w[1])));
                        BitConverter.GetBytes(uint.Parse(w[2])).CopyTo(p, 4);
                        return p;
                    default:
                        return New(4, byte.Parse(w[0]), 0, Arg(w, 1));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static byte[] New(int size, byte type, byte reqi, byte byte3)
        {
            byte[] p = new byte[size];
            p[0] = (byte)size;
            p[1] = type;
            p[2] = reqi;
            p[3] = byte3;
            return p;
        }

        private static byte Arg(string[] w, int i)
        {
            return w.Length > i ? byte.Parse(w[i]) : (byte)0;
        }

        /// <summary>
        /// The line from its word number i on, spaces kept.
        /// </summary>
        private static string Rest(string line, int i)
        {
            string[] parts = line.Trim().Split(new char[] { ' ' }, i + 1, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > i ? parts[i] : "";
        }

        private static void Put(byte[] p, int offset, string text, int length)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Array.Copy(bytes, 0, p, offset, Math.Min(bytes.Length, length));
        }

        private static string Text(byte[] p, int offset, int length)
        {
            int end = offset;
            while (end < offset + length && end < p.Length && p[end] != 0)
                end++;
            return Encoding.ASCII.GetString(p, offset, Math.Max(0, end - offset));
        }
    }
}
