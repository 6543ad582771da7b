using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using Xunit;

// The tests share MariaDB, the current directory and the static InSim events: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the LFS host on a loopback port: takes one client, keeps each packet it sends (with the
/// host stand-in's readable line for it) and sends packets given in the stand-in's typed format.
/// </summary>
class Host : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<byte[]> packets = new List<byte[]>();
    NetworkStream stream;
    int next;

    public Host()
    {
        listener.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
    }

    public void Accept()
    {
        Task<TcpClient> accept = listener.AcceptTcpClientAsync();
        Assert.True(accept.Wait(20000), "the client did not connect");
        stream = accept.Result.GetStream();
        new Thread(() =>
        {
            byte[] p;
            try
            {
                while ((p = LFSHost.Program.Read(stream)) != null)
                    lock (packets)
                    {
                        packets.Add(p);
                        Monitor.PulseAll(packets);
                    }
            }
            catch (IOException)
            {
            }
        }) { IsBackground = true }.Start();
    }

    public void Send(string line)
    {
        byte[] p = LFSHost.Program.Parse(line);
        Assert.NotNull(p);
        Send(p);
    }

    public void Send(byte[] p)
    {
        stream.Write(p, 0, p.Length);
    }

    /// <summary>
    /// The lines of the packets received from the last match on, up to and including the next
    /// line that holds the text.
    /// </summary>
    public List<string> Until(string text, int seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        List<string> seen = new List<string>();
        lock (packets)
            while (true)
            {
                while (next + seen.Count < packets.Count)
                {
                    seen.Add(LFSHost.Program.Describe(packets[next + seen.Count]));
                    if (seen[seen.Count - 1].Contains(text))
                    {
                        next += seen.Count;
                        return seen;
                    }
                }
                TimeSpan left = end - DateTime.Now;
                Assert.True(left > TimeSpan.Zero && Monitor.Wait(packets, left) || next + seen.Count < packets.Count,
                            "no packet with '" + text + "' after:\n" + string.Join("\n", seen));
            }
    }

    public string Expect(string text, int seconds = 15)
    {
        return Until(text, seconds).Last();
    }

    /// <summary>
    /// The bytes of the packet that the last Until or Expect matched.
    /// </summary>
    public byte[] Last
    {
        get { lock (packets) return packets[next - 1]; }
    }

    public void Dispose()
    {
        if (stream != null)
            stream.Close();
        listener.Stop();
    }
}

/// <summary>
/// The built LFSMail program as a child process in a folder of its own, with the shipped
/// config.txt (some options changed) pointing at a Host.
/// </summary>
class LFSMailProcess : IDisposable
{
    public readonly Host Host = new Host();
    public readonly string Dir = Db.NewDir();
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    /// <summary>
    /// Options are "key=value" lines. The master settings download goes to proxy, by default a
    /// closed port, so that it fails at once.
    /// </summary>
    public LFSMailProcess(params string[] options) : this("http://127.0.0.1:9", null, true, options)
    {
    }

    /// <summary>
    /// masterCopy, when given, is copied in as master_mysql.dat before the start.
    /// </summary>
    public LFSMailProcess(string proxy, string masterCopy, bool connects, params string[] options)
    {
        if (masterCopy != null)
            File.Copy(masterCopy, Path.Combine(Dir, "master_mysql.dat"));
        List<string> config = File.ReadAllText(Db.Built("config.txt")).Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
        foreach (string option in options.Concat(new string[] { "insim_tcpport=" + Host.Port }))
            config = config.Select(l => l.StartsWith(option.Split('=')[0] + "=") ? option : l).ToList();
        File.WriteAllText(Path.Combine(Dir, "config.txt"), string.Join("\r\n", config));
        File.Copy(Db.Built("badlanguage.txt"), Path.Combine(Dir, "badlanguage.txt"));
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Db.Built("LFSMail.exe") + "\"");
        start.WorkingDirectory = Dir;
        start.UseShellExecute = false;
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.EnvironmentVariables["http_proxy"] = proxy;
        process = Process.Start(start);
        process.OutputDataReceived += (s, e) =>
        {
            lock (output)
            {
                output.AppendLine(e.Data);
                Monitor.PulseAll(output);
            }
        };
        process.BeginOutputReadLine();
        if (connects)
        {
            Host.Accept();
            WaitFor("Up and running");
        }
    }

    public void WaitFor(string text)
    {
        DateTime end = DateTime.Now.AddSeconds(20);
        lock (output)
            while (!output.ToString().Contains(text))
                Assert.True(DateTime.Now < end && Monitor.Wait(output, end - DateTime.Now) || output.ToString().Contains(text),
                            "LFSMail did not print '" + text + "':\n" + output);
    }

    public string Output
    {
        get { lock (output) return output.ToString(); }
    }

    /// <summary>
    /// Round trip through LFSMail: once "!settings" is answered, all it did for the packets sent
    /// before has been received.
    /// </summary>
    public List<string> Sync(byte ucid)
    {
        Host.Send("MSO " + ucid + " sync !settings");
        return Host.Until("MTC ucid=" + ucid + " plid=0 text=Not implemented yet");
    }

    public void Dispose()
    {
        try
        {
            process.Kill();
        }
        catch (InvalidOperationException)
        {
        }
        Host.Dispose();
    }
}

/// <summary>
/// MariaDB as the programs use it, for setting up and checking rows.
/// </summary>
static class Db
{
    public const string Mail = "Server=127.0.0.1;Database=lfsmail;Uid=lfsmail;Pwd=lfsmail";
    public const string Client = "Server=127.0.0.1;Database=DATABASE_NAME;Uid=DATABASE_USER;Pwd=DATABASE_PASSWORD";

    public static object Scalar(string database, string sql, params object[] values)
    {
        using (MySqlConnection connection = new MySqlConnection(database))
        {
            connection.Open();
            MySqlCommand command = new MySqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@" + i, values[i]);
            return command.ExecuteScalar();
        }
    }

    public static void AddMail(string to, string from, string subject, string contents, string read = "N")
    {
        Scalar(Mail, "INSERT INTO mail VALUES(0, @0, @1, @2, @3, @4, 'N', 'N', NOW())", to, from, subject, contents, read);
    }

    /// <summary>
    /// A user name no earlier run has used.
    /// </summary>
    public static string Name(string start)
    {
        return start + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    /// <summary>
    /// A file of the build's output, where the tests run from.
    /// </summary>
    public static string Built(string file)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
    }

    public static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), Name("lfs"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
