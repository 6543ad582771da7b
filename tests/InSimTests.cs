/*
 * Tests InSimInterface as a client against a Host, checking the exact bytes of the packets it
 * sends and the fields it decodes from the packets it receives. Each received packet raises a
 * static event in Events; the test's handlers format the fields into a string and add it to the
 * raised queue. After each Host.Send the test takes one string with Next, so events are compared
 * in the order the packets were sent. Outgoing packets are checked through Host.Expect followed by
 * Host.Last.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using LFS_External.InSim;
using LFS_External.InSim.Enums;
using LFS_External.InSim.Flags;
using LFS_External.InSim.Packets;
using Xunit;

/// <summary>
/// LFS_External.InSim against a Host on a loopback port.
/// </summary>
public class InSimTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test reads its own queue; handlers left on the
    /// static events by earlier tests still fire, but into their own old queues.
    /// </summary>
    readonly BlockingCollection<string> raised = new BlockingCollection<string>();

    static InSimInterface Connect(Host host)
    {
        // The second number, 1234, appears in the ISI as the little-endian pair 0xD2 0x04, '!' is
        // the prefix, and 100 is the interval.
        InSimInterface insim = new InSimInterface(new ConnectionSettings("127.0.0.1", (ushort)host.Port, 1234,
            InSimFlags.ISF_LOCAL | InSimFlags.ISF_MCI, '!', 100, "secret", "Tester"));
        // The listener's backlog lets the TCP connect complete before the host accepts it.
        insim.Connect();
        host.Accept();
        return insim;
    }

    string Next()
    {
        string s;
        // Waits at most ten seconds, then fails with the message.
        Assert.True(raised.TryTake(out s, 10000), "no event raised");
        return s;
    }

    [Fact]
    public void ConnectSendsIsiWithTheSettings()
    {
        using (Host host = new Host())
        {
            Connect(host);
            host.Expect("ISI");
            // ISI layout: size 44, type 1, the port pair at 4 and 5, the flags byte 36 at 6, the
            // prefix at 9, and interval 100 at 10. The 16-byte password starts at 12 and the
            // 16-byte name at 28, zero-padded.
            byte[] expected = new byte[44];
            new byte[] { 44, 1, 0, 0, 0xD2, 0x04, 36, 0, 0, (byte)'!', 100, 0 }.CopyTo(expected, 0);
            Encoding.ASCII.GetBytes("secret").CopyTo(expected, 12);
            Encoding.ASCII.GetBytes("Tester").CopyTo(expected, 28);
            Assert.Equal(expected, host.Last);
        }
    }

    [Fact]
    public void PacketsRaiseTheirEventsWithTheirFields()
    {
        using (Host host = new Host())
        {
            Connect(host);
            Events.NCN_Received += p => raised.Add(string.Join(" ", p.Size, p.Type, p.ReqI, p.UCID, p.UName, p.PName, p.Admin, p.Flags));
            Events.CNL_Received += p => raised.Add("CNL " + p.UCID);
            Events.CPR_Received += p => raised.Add(string.Join(" ", "CPR", p.UCID, p.PName, p.Plate));
            Events.NPL_Received += p => raised.Add(string.Join(" ", "NPL", p.PLID, p.UCID, p.PType, p.Flags, p.PName, p.Plate, p.CName, p.SName,
                p.Tyre_FL, p.Tyre_FR, p.Tyre_RL, p.Tyre_RR, p.H_Mass, p.Pass));
            Events.PLL_Received += p => raised.Add("PLL " + p.PLID);
            Events.TOC_Received += p => raised.Add(string.Join(" ", "TOC", p.PLID, p.OldUCID, p.NewUCID));
            Events.STA_Received += p => raised.Add(string.Join(" ", "STA", p.Flags, p.NumP, p.NumConns, p.NumFinished, p.RaceInProg, p.QualMins,
                p.RaceLaps, p.Track, p.Weather, p.Wind));
            Events.MSO_Received += p => raised.Add(string.Join(" ", "MSO", p.UCID, p.TextStart, p.Msg));
            Events.BTC_Received += p => raised.Add(string.Join(" ", "BTC", p.ReqI, p.UCID, p.ClickID));
            Events.BTT_Received += p => raised.Add(string.Join(" ", "BTT", p.ReqI, p.UCID, p.ClickID, p.Text));
            Events.BFN_Received += p => raised.Add(string.Join(" ", "BFN", p.SubT, p.UCID));

            host.Send("NCN 3 alice ^1Alice 1 4 7");
            // The host line's trailing 7 becomes ReqI: size 56, type 18, ReqI 7, UCID 3, admin 1,
            // flags 4.
            Assert.Equal("56 18 7 3 alice ^1Alice 1 4", Next());
            host.Send("CNL 3");
            Assert.Equal("CNL 3", Next());
            host.Send("CPR 3 ^2Al PLATE1234");
            // The plate field holds eight characters, so PLATE1234 arrives as PLATE123.
            Assert.Equal("CPR 3 ^2Al PLATE123", Next());
            // Built by hand: PLID 5, UCID 3, PType 6, and flag bytes 0x01 0x02, read little-endian
            // as 0x0201 = 513. Tyres sit at 60 to 63, mass 50 at 64, and Pass 2 at 67; byte 65
            // (10) is not among the printed fields.
            byte[] npl = new byte[76];
            new byte[] { 76, 21, 0, 5, 3, 6, 0x01, 0x02 }.CopyTo(npl, 0);
            Encoding.ASCII.GetBytes("^1Alice").CopyTo(npl, 8);
            Encoding.ASCII.GetBytes("AB12").CopyTo(npl, 32);
            Encoding.ASCII.GetBytes("XRT").CopyTo(npl, 40);
            Encoding.ASCII.GetBytes("RedSkin").CopyTo(npl, 44);
            new byte[] { 1, 2, 3, 4, 50, 10, 0, 2 }.CopyTo(npl, 60);
            host.Send(npl);
            Assert.Equal("NPL 5 3 6 513 ^1Alice AB12 XRT RedSkin 1 2 3 4 50 2", Next());
            host.Send("PLL 5");
            Assert.Equal("PLL 5", Next());
            host.Send("TOC 5 3 4");
            Assert.Equal("TOC 5 3 4", Next());
            byte[] sta = new byte[28];
            // Flag bytes 0x01 0x02 at 8 and 9 print as two named flags. Bytes 12 to 17 give the
            // six counts in order, with the track at 20 and weather and wind at 26 and 27.
            new byte[] { 28, 5, 0, 0, 0, 0, 0, 0, 0x01, 0x02, 0, 0, 6, 7, 2, 1, 15, 5 }.CopyTo(sta, 0);
            Encoding.ASCII.GetBytes("BL1R").CopyTo(sta, 20);
            sta[26] = 2;
            sta[27] = 1;
            host.Send(sta);
            Assert.Equal("STA ISS_GAME, ISS_MULTI 6 7 2 1 15 5 BL1R 2 1", Next());
            host.Send("MSO 3 ^1Alice !mail inbox");
            // The host prefixes the sender's name, and TextStart 10 is the length of "^1Alice : ",
            // where the typed text begins.
            Assert.Equal("MSO 3 10 ^1Alice : !mail inbox", Next());
            host.Send("BTC 3 40 235");
            // The host line gives UCID 3, ReqI 40 and ClickID 235; the handler prints ReqI first.
            Assert.Equal("BTC 40 3 235", Next());
            host.Send("BTT 3 20 4 hello there");
            Assert.Equal("BTT 20 3 4 hello there", Next());
            host.Send("BFN request 3");
            // The request subtype arrives as the number 3, alongside UCID 3.
            Assert.Equal("BFN 3 3", Next());
        }
    }

    [Fact]
    public void HeaderOnlyPacketsRaiseTheirEvents()
    {
        using (Host host = new Host())
        {
            Connect(host);
            Events.VER_Received += p => raised.Add(p.Type + " " + p.Zero);
            Events.CPP_Received += p => raised.Add(p.Type + " " + p.Zero);
            Events.ISM_Received += p => raised.Add(p.Type + " " + p.Zero);
            Events.III_Received += p => raised.Add(p.Type + " " + p.Zero);
            Events.VTN_Received += p => raised.Add(p.Type + " " + p.Zero);
            Events.RST_Received += p => raised.Add(p.Type + " " + p.Zero);
            Events.AXI_Received += p => raised.Add(p.Type + " " + p.Zero);
            Events.PLP_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.LAP_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.SPX_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.PIT_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.PSF_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.PLA_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.CCH_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.PEN_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.FLG_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.PFL_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.FIN_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.RES_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.CRS_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.AXO_Received += p => raised.Add(p.Type + " " + p.PLID);
            Events.REO_Received += p => raised.Add(p.Type + " " + p.NumP);
            Events.NLP_Received += p => raised.Add(p.Type + " " + p.NumP);
            Events.MCI_Received += p => raised.Add(p.Type + " " + p.NumC);

            // The host line sets the fourth header byte to 9, which is the field each handler
            // prints (Zero, PLID, NumP or NumC). Type prints as its number, so the string matches.
            foreach (int type in new int[] { 2, 9, 10, 12, 16, 17, 43, 22, 24, 25, 26, 27, 28, 29, 30, 32, 33, 34, 35, 41, 44, 36, 37, 38 })
            {
                host.Send(type + " 9");
                Assert.Equal(type + " 9", Next());
            }
        }
    }

    [Fact]
    public void TinyAndSmallSubtypesRaiseTheirEventsAndKeepAliveIsAnswered()
    {
        using (Host host = new Host())
        {
            Connect(host);
            Events.REPLY_Received += () => raised.Add("REPLY");
            Events.VTC_Received += () => raised.Add("VTC");
            Events.MPE_Received += () => raised.Add("MPE");
            Events.REN_Received += () => raised.Add("REN");
            Events.CLR_Received += () => raised.Add("CLR");
            Events.AXC_Received += () => raised.Add("AXC");
            Events.RTP_Received += t => raised.Add("RTP " + t);
            Events.VTA_Received += a => raised.Add("VTA " + a);

            foreach (string subT in new string[] { "REPLY", "VTC", "MPE", "REN", "CLR", "AXC" })
            {
                host.Send("TINY " + subT + " 3");
                Assert.Equal(subT, Next());
            }
            // 3000000000 is above int's maximum of 2147483647, so an exact echo shows the value is
            // read as unsigned 32-bit.
            host.Send("SMALL RTP 3000000000");
            Assert.Equal("RTP 3000000000", Next());
            host.Send("SMALL VTA 2");
            Assert.Equal("VTA 2", Next());

            // The client answers the keep-alive with a bare TINY: size 4, type 3, ReqI 0, subtype
            // 0.
            host.Send("TINY NONE");
            host.Expect("TINY TINY_NONE");
            Assert.Equal(new byte[] { 4, 3, 0, 0 }, host.Last);
        }
    }

    [Fact]
    public void SendsWriteTheirPackets()
    {
        using (Host host = new Host())
        {
            InSimInterface insim = Connect(host);

            insim.Send_TINY(Tiny.TINY_NCN, 5);
            host.Expect("TINY");
            // ReqI 5 lands at byte 2 and the TINY_NCN subtype as 13 at byte 3.
            Assert.Equal(new byte[] { 4, 3, 5, 13 }, host.Last);

            // 72 bytes = 8 header + 64 text; the 70 characters are cut to 63, leaving a
            // terminating zero. Arguments 3 and 2 land at bytes 4 and 5.
            insim.Send_MTC_MessageToConnection(new string('x', 70), 3, 2);
            host.Expect("MTC");
            byte[] mtc = new byte[72];
            new byte[] { 72, 14, 0, 0, 3, 2 }.CopyTo(mtc, 0);
            Encoding.ASCII.GetBytes(new string('x', 63)).CopyTo(mtc, 8);
            Assert.Equal(mtc, host.Last);

            insim.Send_BFN_DeleteButton(BtnFunc.BFN_CLEAR, 9, 3);
            host.Expect("BFN");
            // Subtype BFN_CLEAR is 1 at byte 3; the third argument, 3, lands at byte 4 and the
            // second, 9, at byte 5.
            Assert.Equal(new byte[] { 8, 42, 0, 1, 3, 9, 0, 0 }, host.Last);

            insim.Send_BTN_CreateButton("abcde", ButtonStyles.ISB_CLICK | ButtonStyles.ISB_DARK, 5, 20, 30, 40, 7, 3, 40, true);
            host.Expect("BTN");
            // The 12-byte header is followed by "abcde" zero-padded to 8, making size 20. Byte 5
            // is 128 for the true flag, and byte 6 holds the combined style 40. The four position
            // numbers 5, 20, 30, 40 are written in reverse at bytes 8 to 11.
            Assert.Equal(new byte[] { 20, 45, 40, 3, 7, 128, 40, 0, 40, 30, 20, 5 }.Concat(Encoding.ASCII.GetBytes("abcde\0\0\0")), host.Last);

            insim.Send_BTN_CreateButton("Go", "Cap", ButtonStyles.ISB_LEFT, 5, 20, 30, 40, 24, 8, 3, 20, false);
            host.Expect("BTN");
            // A caption is sent as a zero byte, the caption, a zero byte and the text, padded to
            // 8. The argument 24 lands at byte 7, false leaves byte 5 at 0, and ISB_LEFT is 64.
            Assert.Equal(new byte[] { 20, 45, 20, 3, 8, 0, 64, 24, 40, 30, 20, 5 }.Concat(Encoding.ASCII.GetBytes("\0Cap\0Go\0")), host.Last);
        }
    }
}
