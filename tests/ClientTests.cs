/*
 * Tests the client form and SQLInfo against a Host on a loopback port and the MariaDB rows they
 * write, which are checked straight through Db. Each test first calls Settings, because Form1 and
 * SQLInfo read settings.ini from the current directory. StartForm runs the form on its own UI
 * thread, so the test thread touches it only through Invoke. Accounts are saved as packets arrive,
 * so the test polls the database with WaitUntil instead of checking at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LFS_External_Client;
using Xunit;

/// <summary>
/// The LFS External Client: Form1 in a window under Xvfb, the test playing the host, and
/// SQLInfo's calls on MariaDB.
/// </summary>
public class ClientTests
{
    /// <summary>
    /// Writes settings.ini into a folder of its own and makes it the current directory, where the
    /// program reads it.
    /// </summary>
    static void Settings(int insimPort, string databaseHost = "127.0.0.1")
    {
        // Each call gets a new directory, so an earlier test's settings.ini is never read again;
        // the directory is process-wide, one reason the tests run one at a time.
        Environment.CurrentDirectory = Db.NewDir();
        File.WriteAllText("settings.ini", "host_address 127.0.0.1\ninsim_port " + insimPort + "\nadmin_password secret\ndatabase_host " + databaseHost + "\n");
    }

    /// <summary>
    /// Runs Form1 on a thread of its own, as Program.Main does, and returns its status line once
    /// the window is shown.
    /// </summary>
    static string StartForm(out Form form)
    {
        Form started = null;
        ManualResetEvent shown = new ManualResetEvent(false);
        // Application.Run blocks until the window closes, so this thread lives exactly as long as
        // the form.
        new Thread(() =>
        {
            started = new Form1();
            started.Shown += (s, e) => shown.Set();
            Application.Run(started);
        }).Start();
        // Shown fires after the form's load work, so by now the status line holds the outcome of
        // the connect attempts.
        Assert.True(shown.WaitOne(30000), "the window did not open");
        form = started;
        // Controls belong to the UI thread, so the text of the first control is read there through
        // Invoke.
        return (string)form.Invoke(new Func<string>(() => started.Controls[0].Text));
    }

    static void Close(Form form)
    {
        // Closing ends Application.Run and with it the form's thread.
        form.Invoke(new Action(form.Close));
    }

    static void WaitUntil(Func<bool> condition)
    {
        // Polls up to 100 times at 100 ms, about ten seconds; the final assert tests the condition
        // once more, so a state reached during the last sleep still passes.
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    static long Count(string sql, string user)
    {
        // sql follows FROM, so callers pass a table plus a WHERE that uses @0; MySQL returns
        // COUNT(*) as a 64-bit integer, hence the cast to long.
        return (long)Db.Scalar(Db.Client, "SELECT COUNT(*) FROM " + sql, user);
    }

    [Fact]
    public void ConnectsAndKeepsTheAccountsOfTheHostsDrivers()
    {
        // Random suffixes keep these names apart from rows left by earlier runs in the shared
        // database.
        string newcomer = Db.Name("new"), known = Db.Name("known");
        Form form;
        using (Host host = new Host())
        {
            Settings(host.Port);
            string status = StartForm(out form);
            try
            {
                host.Accept();
                // The client opens with ISI carrying the admin password from settings.ini, then
                // asks for the connection list.
                host.Expect("ISI admin=secret prefix= name=LFS External");
                host.Expect("TINY TINY_NCN reqi=1");
                Assert.Equal("Connected to 127.0.0.1:" + host.Port, status);

                // A known account with distinctive values (cash 12345, totaltime 5), so a later
                // save can be told apart.
                Db.Scalar(Db.Client, "INSERT INTO Users(username, cash, goods, distance, joindate, lastlotto, totaltime, officertime) VALUES(@0, 12345, 1, 2, 3, 4, 5, 6)", known);
                host.Send("NCN 2 " + known + " Known 0 0 1");
                host.Send("NCN 3 " + newcomer + " New");
                // The newcomer gets a fresh account with 40000 cash and a UF1 car row, while the
                // known driver gains no car row.
                WaitUntil(() => Count("UF1 WHERE username=@0", newcomer) == 1);
                Assert.Equal(40000, Db.Scalar(Db.Client, "SELECT cash FROM Users WHERE username=@0", newcomer));
                Assert.Equal(0L, Count("UF1 WHERE username=@0", known));

                // The row is changed behind the client's back; after CNL the client saves its
                // loaded copy, so cash goes from 999 back to 12345.
                Db.Scalar(Db.Client, "UPDATE Users SET cash=999 WHERE username=@0", known);
                host.Send("CNL 2");
                WaitUntil(() => Count("Users WHERE cash=12345 AND totaltime=5 AND username=@0", known) == 1);
            }
            finally
            {
                Close(form);
            }
        }
    }

    [Fact]
    public void ShowsWhatFailed()
    {
        Form form;
        // Names under the reserved .invalid domain never resolve, so the database connection fails
        // before InSim is tried.
        Settings(29999, "nohost.invalid");
        Assert.Equal("MySQL connection failed", StartForm(out form));
        Close(form);

        // Binding port 0 gets a free port; stopping the listener leaves a port that refuses
        // connections.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        Settings(((IPEndPoint)closed.LocalEndpoint).Port);
        closed.Stop();
        Assert.StartsWith("InSim connection failed: ", StartForm(out form));
        Close(form);
    }

    [Fact]
    public void SQLInfoMakesLoadsAndSavesAccounts()
    {
        // Port 0 is never connected to; SQLInfo needs only the database settings.
        Settings(0);
        SQLInfo info = new SQLInfo();
        Assert.True(info.StartUp());
        string a = Db.Name("a"), b = Db.Name("b"), c = Db.Name("c");

        clsConnection conn = new clsConnection();
        conn.Username = a;
        info.NewUser(ref conn, a, true);
        conn.Cash = 500;
        conn.TotalTime = 77;
        info.UpdateUser(conn);
        clsConnection loaded = new clsConnection();
        loaded.Username = a;
        Assert.True(info.GetUser(ref loaded, a));
        Assert.Equal(new object[] { 500, 77, conn.JoinDate }, new object[] { loaded.Cash, loaded.TotalTime, loaded.JoinDate });
        // With true an existing name is not inserted again, even when the connection's Username
        // (b) differs from the name given; with false a second row is added, making 2.
        info.NewUser(ref loaded, a, true);
        clsConnection stale = new clsConnection();
        stale.Username = b;
        info.NewUser(ref stale, a, true);
        Assert.Equal(1L, Count("Users WHERE username=@0", a));
        info.NewUser(ref loaded, a, false);
        Assert.Equal(2L, Count("Users WHERE username=@0", a));

        clsConnection unknown = new clsConnection();
        unknown.Username = b;
        Assert.False(info.GetUser(ref unknown, b));
        // One overload takes the name from the connection and the other takes it directly; both
        // create cash 40000 plus a UF1 row, which the join checks.
        info.NewUser(ref unknown);
        info.NewUser(c);
        foreach (string user in new string[] { b, c })
            Assert.Equal(1L, Count("Users JOIN UF1 USING (username) WHERE cash=40000 AND username=@0", user));

        clsConnection nameless = new clsConnection();
        nameless.Username = "";
        // An empty name creates no row.
        info.NewUser(ref nameless, "", true);
        Assert.Equal(0L, Count("Users WHERE username=@0", ""));
    }

    [Fact]
    public void SQLInfoCarsOfficersResetAndDelete()
    {
        Settings(0);
        SQLInfo info = new SQLInfo();
        Assert.True(info.StartUp());
        string a = Db.Name("a");
        info.NewUser(a);
        info.SQL.AddCar(a, "XRT");
        // The starting UF1 car comes first, followed by the added XRT.
        Assert.Equal(new List<string> { "UF1", "XRT" }, info.GetUserCars(a));

        info.AddOfficer(a);
        Assert.Equal(1, info.GetUserOfficer(a));
        info.RemoveOfficer(a);
        Assert.Equal(0, info.GetUserOfficer(a));

        Db.Scalar(Db.Client, "UPDATE Users SET cash=5 WHERE username=@0", a);
        // Resetting restores cash to 40000 and removes every car but UF1.
        info.AccountReset(a);
        Assert.Equal(40000, Db.Scalar(Db.Client, "SELECT cash FROM Users WHERE username=@0", a));
        Assert.Equal(new List<string> { "UF1" }, info.GetUserCars(a));

        // Deleting removes both the account and its car rows.
        info.DeleteAccount(a);
        clsConnection gone = new clsConnection();
        gone.Username = a;
        Assert.False(info.GetUser(ref gone, a));
        Assert.Empty(info.GetUserCars(a));
    }
}
