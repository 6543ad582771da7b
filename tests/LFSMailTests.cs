/*
 * Runs the LFSMail program end to end: each test starts it through LFSMailProcess, plays the host
 * by sending text packets with mail.Host.Send, and checks the packets the program sends back with
 * Expect, Until or Sync. Db seeds mail rows before a run and reads them afterwards, and Db.Name
 * supplies most of the usernames. Every test registers its players through Connect first, because
 * the program's replies carry the username and nickname that were given in the NCN line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The built LFSMail program as a child process, the test playing the host and MariaDB holding
/// the mail.
/// </summary>
public class LFSMailTests
{
    /// <summary>
    /// Tests match this as a substring, so it fits whatever ucid and plid prefix comes before it.
    /// </summary>
    const string Notify = "text=^7This host has LFS Mail, type ^3!mail ^7to open it";

    /// <summary>
    /// For Connect(mail, 1, "alice") this sends "NCN 1 alice ^1alice 0 0 255", so the nickname is
    /// the username coloured with ^ucid, which is why later lists expect "^1" + alice. Tests that
    /// want the new-mail notices pass reqI 0; with the default 255, the last test of NoticesNewMail
    /// asserts that no notice is sent.
    /// </summary>
    static void Connect(LFSMailProcess mail, int ucid, string user, int reqI = 255)
    {
        mail.Host.Send("NCN " + ucid + " " + user + " ^" + ucid + user + " 0 0 " + reqI);
    }

    [Fact]
    public void StartsInCustomModeAndAsksForTheHostsState()
    {
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            // These four lines are expected in this order on startup: the ISI login first, then
            // requests for players, connections and state.
            mail.Host.Expect("ISI admin= prefix=! name=LFS Mail flags=ISF_MCI");
            mail.Host.Expect("TINY TINY_NPL reqi=255");
            mail.Host.Expect("TINY TINY_NCN reqi=255");
            mail.Host.Expect("TINY TINY_SST reqi=255");
            // Removing "\r" lets the two-line console message match whatever line ending the
            // output uses.
            Assert.Contains("Connecting to MySql... (Custom)\nConnection succeeded", mail.Output.Replace("\r", ""));
        }
    }

    [Fact]
    public void StartsInMasterModeFromTheMasterServerOrItsSavedCopy()
    {
        // Listening on port 0 and stopping again finds a free loopback port for MasterSettings.exe
        // to serve on.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Process master = Process.Start(new ProcessStartInfo("mono", "\"" + Db.Built("MasterSettings.exe") + "\" " + port + " 127.0.0.1 lfsmail mail lfsmail lfsmail")
                                       { UseShellExecute = false, RedirectStandardOutput = true });
        // Reading one line of its output makes the test wait until the master process is running
        // before LFSMail asks it for settings.
        master.StandardOutput.ReadLine();
        string saved;
        try
        {
            using (LFSMailProcess mail = new LFSMailProcess("http://127.0.0.1:" + port, null, true, "mysql_usemaster=true"))
            {
                Assert.Contains("Returned master MySql settings successfully", mail.Output);
                Assert.Contains("Connecting to MySql... (Master)", mail.Output);
                saved = Path.Combine(mail.Dir, "master_mysql.dat");
                // The saved master settings split on '\n' into exactly five pieces.
                Assert.Equal(5, File.ReadAllText(saved).Split('\n').Length);
            }
        }
        finally
        {
            // Killing the master in finally means the two later runs cannot reach it, whatever
            // happened in the first run.
            master.Kill();
        }
        // With the master gone, passing the saved file still gives Master mode, so the settings
        // must come from that copy.
        using (LFSMailProcess mail = new LFSMailProcess("http://127.0.0.1:" + port, saved, true, "mysql_usemaster=true"))
            Assert.Contains("Connecting to MySql... (Master)", mail.Output);
        // With no saved copy and the third argument false, the program must report that it could
        // not fetch the settings and that the connection failed; WaitFor gives those messages time
        // to appear.
        using (LFSMailProcess mail = new LFSMailProcess("http://127.0.0.1:" + port, null, false, "mysql_usemaster=true"))
        {
            mail.WaitFor("ERROR: unable to retrieve master MySql settings");
            mail.WaitFor("Connection failed");
        }
    }

    [Fact]
    public void TracksConnectionsThroughRenamesAndLeaving()
    {
        string alice = Db.Name("alice"), bob = Db.Name("bob");
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            Connect(mail, 1, alice);
            Connect(mail, 2, bob);
            // The !pm list shows one button per connection; clickid 239 is the last button
            // awaited, and clicking it clears the buttons (see ShiftIMenuAndItsButtons).
            mail.Host.Send("MSO 1 Alice !pm");
            List<string> list = mail.Host.Until("clickid=239");
            // Each entry's clickid equals its ucid, and its text is the nickname, two spaces, a
            // dash and the username in brackets.
            Assert.Contains(list, l => l.Contains("clickid=1 ") && l.Contains("text=^7^1" + alice + "  ^7-  (" + alice + "^7)"));
            Assert.Contains(list, l => l.Contains("clickid=2 ") && l.Contains("text=^7^2" + bob + "  ^7-  (" + bob + "^7)"));

            // CPR changes ucid 2's nickname and CNL removes ucid 1, so the next list shows
            // "^3Bobby" with bob's username and no trace of alice.
            mail.Host.Send("CPR 2 ^3Bobby PLATE");
            mail.Host.Send("CNL 1");
            mail.Host.Send("MSO 2 Bob !pm");
            list = mail.Host.Until("clickid=239");
            Assert.Contains(list, l => l.Contains("text=^7^3Bobby  ^7-  (" + bob + "^7)"));
            Assert.DoesNotContain(list, l => l.Contains(alice));
        }
    }

    [Fact]
    public void NoticesNewMailAndNotifiesNewClientsOnConnect()
    {
        string two = Db.Name("two"), one = Db.Name("one"), none = Db.Name("none");
        // two gets three mails, but the third is added with "Y", so the count expected below is 2,
        // not 3.
        Db.AddMail(two, "x", "s1", "c");
        Db.AddMail(two, "x", "s2", "c");
        Db.AddMail(two, "x", "s3", "c", "Y");
        Db.AddMail(one, "x", "s1", "c");
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            Connect(mail, 1, two, 0);
            // Two mails use the plural "mails"; one mail uses "mail" at the next check.
            mail.Host.Expect("MTC ucid=1 plid=0 text=^7You have ^22 ^7new LFS mails, type ^3!mail");
            mail.Host.Expect("MTC ucid=1 plid=0 " + Notify);
            Connect(mail, 2, one, 0);
            mail.Host.Expect("MTC ucid=2 plid=0 text=^7You have ^21 ^7new LFS mail, type ^3!mail");
            Connect(mail, 3, none, 0);
            // A user with no mail gets only the Notify line, so exactly one line for ucid 3
            // appears up to and including it.
            Assert.Single(mail.Host.Until("MTC ucid=3 plid=0 " + Notify), l => l.Contains("ucid=3"));
            Connect(mail, 4, Db.Name("reply"));
            Assert.DoesNotContain(mail.Sync(4), l => l.Contains(Notify));
        }
    }

    [Fact]
    public void NoticesFollowTheRaceAndQualifyingLimits()
    {
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            // The numbers are paired with sent: 6 in the race field stops the notices and 5 allows
            // them, 16 in the qualifying field stops them and 15 allows them, and state 0 allows
            // them.
            string[] state = { "STA 1 6 0", "STA 1 5 0", "STA 2 0 16", "STA 2 0 15", "STA 0 0 0" };
            bool[] sent = { false, true, false, true, true };
            for (int i = 0; i < state.Length; i++)
            {
                byte ucid = (byte)(i + 1);
                // Each round uses a new user with one mail and a new ucid, so earlier rounds
                // cannot be counted again.
                string user = Db.Name("lim");
                Db.AddMail(user, "x", "s", "c");
                mail.Host.Send(state[i]);
                Connect(mail, ucid, user, 0);
                List<string> lines = mail.Sync(ucid);
                // Two lines, the mail count and Notify, are expected when sent is true. The
                // trailing space keeps "ucid=1" from matching ucid 10 and up, and "Not
                // implemented" replies are left out of the count.
                Assert.Equal(sent[i] ? 2 : 0, lines.Count(l => l.Contains("MTC ucid=" + ucid + " ") && !l.Contains("Not implemented")));
            }
        }
    }

    [Fact]
    public void TimersNoticeNewMailAndNotifyTheSpectators()
    {
        string a = Db.Name("a");
        Db.AddMail(a, "x", "s", "c");
        // The sleep below counts from before the process starts, so the check comes 63 seconds
        // after startup in total.
        Stopwatch started = Stopwatch.StartNew();
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            Connect(mail, 1, a);
            Connect(mail, 2, Db.Name("b"));
            Connect(mail, 3, Db.Name("c"));
            Connect(mail, 4, Db.Name("d"));
            // Player 11 stays on track for ucid 1, player 12 leaves so ucid 4 spectates, and
            // player 13 is taken over from ucid 2 by ucid 3, leaving ucid 2 a spectator. The TOC
            // lines for plid 99 refer to no known player.
            mail.Host.Send("TOC 99 1 4");
            mail.Host.Send("NPL 11 1 A XRT");
            mail.Host.Send("NPL 12 4 D XRT");
            mail.Host.Send("PLL 12");
            mail.Host.Send("NPL 13 2 B XRT");
            mail.Host.Send("TOC 13 2 3");
            mail.Host.Send("TOC 99 1 4");
            mail.Host.Send("STA 1 3 0");
            mail.Sync(1);
            Thread.Sleep(TimeSpan.FromSeconds(63) - started.Elapsed);
            List<string> lines = mail.Sync(1);
            Assert.Contains("MTC ucid=1 plid=0 text=^7You have ^21 ^7new LFS mail, type ^3!mail", lines);
            // Each line's ucid is cut out between the first '=' and the next space, so only
            // spectators 2 and 4 get Notify, in that order.
            Assert.Equal(new string[] { "2", "4" }, lines.Where(l => l.Contains(Notify)).Select(l => l.Split('=')[1].Split(' ')[0]));
        }
    }

    [Fact]
    public void MailIsForTheAllowedAndNotTheBannedUsers()
    {
        string alice = Db.Name("alice"), bob = Db.Name("bob"), carol = Db.Name("carol");
        // alice is allowed in upper case and the names are split on "; ", so matching must ignore
        // case and spaces. bob is allowed and banned at once, so the ban wins; carol is not on the
        // allowed list and is banned from PM only.
        using (LFSMailProcess mail = new LFSMailProcess("lfsmail_allowedusers=" + alice.ToUpper() + "; " + bob, "lfsmail_bannedusers=" + bob,
                                                        "pm_bannedusers=" + carol))
        {
            Connect(mail, 1, alice);
            Connect(mail, 2, bob);
            Connect(mail, 3, carol);
            mail.Host.Send("MSO 1 Alice !mail");
            mail.Host.Expect("BTN ucid=1 reqi=40 clickid=237");
            mail.Host.Send("MSO 2 Bob !mail");
            mail.Host.Expect("MTC ucid=2 plid=0 text=You are not allowed to use LFS Mail on this host");
            mail.Host.Send("MSO 3 Carol !mail");
            mail.Host.Expect("MTC ucid=3 plid=0 text=You are not allowed to use LFS Mail on this host");
            mail.Host.Send("MSO 2 Bob !pm");
            // bob's mail ban does not touch PM, and reqi 20 marks the PM screen where 40 marks the
            // mail screen.
            mail.Host.Expect("BTN ucid=2 reqi=20 clickid=237");
            mail.Host.Send("MSO 3 Carol !pm");
            mail.Host.Expect("MTC ucid=3 plid=0 text=You are not allowed to use PM on this host");
        }
    }

    [Fact]
    public void ComposesAndSendsMailToSeveralUsers()
    {
        string alice = Db.Name("alice"), bob = Db.Name("bob"), carol = Db.Name("carol");
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            Connect(mail, 1, alice);
            mail.Host.Send("MSO 1 Alice !mail");
            // Clickid 233 opens compose, 231 takes the recipients, 229 the subject, 227 adds a
            // body line and 225 sends.
            mail.Host.Send("BTC 1 40 233");
            mail.Host.Expect("text=^3Compose a new LFS mail");
            mail.Host.Expect("typein=24 l=10 t=47 w=20 h=5 caption=Enter username(s). Seperator is ; text=^7To (username):");
            mail.Host.Send("BTC 1 40 225");
            // Sending before recipients and subject are set is refused with this message.
            mail.Host.Expect("clickid=224 inst=0 style=ISB_C1, ISB_RIGHT typein=0 l=45 t=125 w=81 h=6 caption= text=^1You did not supply enough information!");
            mail.Host.Send("BTT 1 40 231 " + bob + "; " + carol);
            mail.Host.Send("BTT 1 40 229 Hello");
            mail.Host.Expect("text=^3Hello");
            // Eleven lines are typed, but the eleventh is refused at the ten-line maximum.
            for (int i = 1; i <= 11; i++)
                mail.Host.Send("BTT 1 40 227 line " + i);
            mail.Host.Expect("text=^7line 10");
            mail.Host.Expect("text=^1Maximum of 10 lines reached");
            mail.Host.Send("BTC 1 40 225");
            mail.Host.Expect("text=^2Your LFS mail has been sent");
            foreach (string to in new string[] { bob, carol })
                Assert.Equal(string.Concat(Enumerable.Range(1, 10).Select(i => "line " + i + "\n")), (string)Db.Scalar(Db.Mail, "SELECT contents FROM mail WHERE srcplayer=@0 AND destplayer=@1 AND subject='Hello'", alice, to));
        }
    }

    [Fact]
    public void ReadingMarksTheMailReadFiltersItAndReplies()
    {
        string alice = Db.Name("alice"), bob = Db.Name("bob");
        // The first name is the recipient and the second the sender, as the From line and the
        // queries below show.
        Db.AddMail(bob, alice, "Hi", "Darn it\nsilly goose here");
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            Connect(mail, 2, bob);
            mail.Host.Send("MSO 2 Bob !mail");
            mail.Host.Expect("reqi=41 clickid=1 inst=0 style=ISB_CLICK, ISB_DARK, ISB_LEFT typein=0 l=10 t=47 w=50 h=5 caption= text=^2New Mail: ^7Hi");
            mail.Host.Send("BTC 2 41 1");
            mail.Host.Expect("text=^3From: ^7" + alice);
            // The bad-language filter replaces each letter of a listed word with '*'. Body lines
            // count down in clickid from 222 and move 4 units lower per line.
            mail.Host.Expect("clickid=222 inst=0 style=ISB_LEFT typein=0 l=10 t=77 w=115 h=5 caption= text=^7**** it");
            mail.Host.Expect("clickid=221 inst=0 style=ISB_LEFT typein=0 l=10 t=81 w=115 h=5 caption= text=^7***** ***** here");
            // Opening the mail is enough to store isread as "Y".
            Assert.Equal("Y", Db.Scalar(Db.Mail, "SELECT isread FROM mail WHERE destplayer=@0", bob));

            // Clickid 226 replies: the recipient is filled with the sender and the subject with
            // "RE: " before the old one.
            mail.Host.Send("BTC 2 40 226");
            mail.Host.Expect("clickid=230 inst=0 style=ISB_DARK, ISB_LEFT typein=0 l=31 t=47 w=40 h=5 caption= text=^3" + alice);
            mail.Host.Expect("text=^3RE: Hi");
            mail.Host.Send("BTT 2 40 227 thanks");
            mail.Host.Send("BTC 2 40 225");
            mail.Host.Expect("text=^2Your LFS mail has been sent");
            Assert.Equal("thanks\n", Db.Scalar(Db.Mail, "SELECT contents FROM mail WHERE destplayer=@0 AND srcplayer=@1 AND subject='RE: Hi'", alice, bob));
        }
    }

    [Fact]
    public void DeletesFromTheInboxAndFromSent()
    {
        string alice = Db.Name("alice"), bob = Db.Name("bob");
        Db.AddMail(bob, alice, "One", "x");
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            Connect(mail, 1, alice);
            Connect(mail, 2, bob);
            mail.Host.Send("MSO 2 Bob !mail");
            mail.Host.Expect("text=^3Inbox (1)");
            // Clickid 2 on the inbox screen (reqi 43) deletes the mail, and the count drops from 1
            // to 0.
            mail.Host.Send("BTC 2 43 2");
            mail.Host.Expect("text=^3Inbox (0)");
            mail.Host.Send("MSO 1 Alice !mail");
            mail.Host.Send("BTC 1 40 234");
            // The sent list still shows the mail as unread, since bob deleted it without opening
            // it.
            mail.Host.Expect("BTN ucid=1 reqi=42 clickid=1 inst=0 style=ISB_CLICK, ISB_DARK, ISB_LEFT typein=0 l=10 t=47 w=50 h=5 caption= text=^7Subject: One ^6(Unread)");
            mail.Host.Expect("text=^3Sent (1)");
            mail.Host.Send("BTC 1 44 2");
            mail.Host.Expect("text=^3Sent (0)");
            // Both deletes set flags on one row, in_del and out_del, and the row stays in the
            // table.
            Assert.Equal("YY", Db.Scalar(Db.Mail, "SELECT CONCAT(in_del, out_del) FROM mail WHERE destplayer=@0", bob));
        }
    }

    [Fact]
    public void PrivateMessagesReachBothSidesFilteredWhenSet()
    {
        // Fixed names are enough here because PM stores no mail rows; the run is repeated with
        // both filter settings on and off.
        foreach (bool filter in new bool[] { true, false })
            using (LFSMailProcess mail = new LFSMailProcess("pm_applybadlanguagefilter=" + filter, "lfsmail_enablebadlanguagefilter=" + filter))
            {
                Connect(mail, 1, "alice");
                Connect(mail, 2, "bob");
                mail.Host.Send("MSO 1 Alice !pm");
                // The PM button for bob takes up to 64 typed characters, so the BTT below becomes
                // the message text.
                mail.Host.Expect("BTN ucid=1 reqi=20 clickid=2 inst=0 style=ISB_CLICK, ISB_DARK typein=64 l=10 t=38 w=50 h=5 caption=PM to ^7^2bob text=^7^2bob  ^7-  (bob^7)");
                mail.Host.Send("BTT 1 20 2 you Darn silly goose");
                string text = filter ? "you **** ***** *****" : "you Darn silly goose";
                List<string> lines = mail.Host.Until("PM to");
                // Until stops at the sender's "PM to" line, so the sender's second line is read
                // separately. The recipient's two lines come first, then the sender's.
                lines.Add(mail.Host.Expect("MTC ucid=1"));
                Assert.Equal(new string[] { "MTC ucid=2 plid=0 text=^7> ^2PM from ^7^1alice^7:", "MTC ucid=2 plid=0 text=^7> ^2" + text,
                                            "MTC ucid=1 plid=0 text=^7> ^2PM to ^7^2bob^7:", "MTC ucid=1 plid=0 text=^7> ^2" + text },
                             lines.Where(l => l.StartsWith("MTC")));
            }
    }

    [Fact]
    public void ShiftIMenuAndItsButtons()
    {
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            Connect(mail, 1, "alice");
            mail.Host.Send("BFN request 1");
            mail.Host.Expect("BFN BFN_CLEAR ucid=1");
            mail.Host.Expect("BTN ucid=1 reqi=30 clickid=1 inst=0 style=ISB_CLICK, ISB_DARK typein=0 l=10 t=35 w=33 h=6 caption= text=^7Manage Mailbox");
            mail.Host.Send("BTC 1 30 1");
            mail.Host.Expect("BTN ucid=1 reqi=40 clickid=235");
            mail.Host.Send("BFN user_clear 1");
            mail.Host.Expect("reqi=30 clickid=3 inst=0 style=ISB_CLICK, ISB_DARK typein=0 l=10 t=42 w=33 h=6 caption= text=^7Private Message");
            mail.Host.Send("BTC 1 30 3");
            mail.Host.Expect("BTN ucid=1 reqi=20 clickid=237 inst=0 style=ISB_DARK, ISB_LEFT typein=0 l=10 t=21 w=120 h=4 caption= text=^3Private Message");
            mail.Host.Send("BTC 1 30 2");
            mail.Host.Expect("MTC ucid=1 plid=0 text=Not implemented yet");
            mail.Host.Send("BTC 1 30 4");
            mail.Host.Expect("MTC ucid=1 plid=0 text=Not implemented yet");
            // Clickid 239 clears every button (clickid 0) on the menu, PM and mail screens alike.
            foreach (int reqI in new int[] { 30, 20, 40 })
            {
                mail.Host.Send("BTC 1 " + reqI + " 239");
                mail.Host.Expect("BFN BFN_CLEAR ucid=1 clickid=0");
            }
        }
    }

    [Fact]
    public void UnknownCommandsGetTheMessageOrTheMenu()
    {
        foreach (bool menu in new bool[] { false, true })
            using (LFSMailProcess mail = new LFSMailProcess("insim_shiftionunknowncommand=" + menu))
            {
                Connect(mail, 1, "alice");
                mail.Host.Send("MSO 1 Alice !Foo bar");
                // The message gives the command in lower case and without its argument; with the
                // setting true, the menu opens instead.
                mail.Host.Expect(menu ? "BTN ucid=1 reqi=30 clickid=237" : "MTC ucid=1 plid=0 text=LFS Mail: Unknown command 'foo'");
            }
    }

    [Fact]
    public void SettingsAndAdminAnswerNotImplemented()
    {
        using (LFSMailProcess mail = new LFSMailProcess())
        {
            // No Connect is made first, and "!ADMIN" in capitals is recognised as well.
            foreach (string command in new string[] { "!settings", "!ADMIN" })
            {
                mail.Host.Send("MSO 1 Alice " + command);
                mail.Host.Expect("MTC ucid=1 plid=0 text=Not implemented yet");
            }
        }
    }
}
