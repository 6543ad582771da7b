// STAND-IN, not the real thing: a plain stand-in for the web server from which LFSMail's master
// mode downloads its MySQL settings. It answers an HTTP GET of /lfsmail/master_mysql.dat with five
// lines (host, database, mail table, user, password), each encrypted with LFSMail's own
// Rijndael.Encrypt and the values GetMasterSqlSettings decrypts with, joined by '\n'. LFSMail
// reaches it through http_proxy=http://127.0.0.1:<port>.
//   mono MasterSettings.exe <port> <host> <database> <table> <user> <password>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MasterSettings
{
    static class Program
    {
        static void Main(string[] args)
        {
            string[] lines = new string[5];
            for (int i = 0; i < 5; i++)
                lines[i] = LFSMail.Rijndael.Encrypt(args[i + 1], "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 5, "IV_PLACEHOLDER16", 256);
            byte[] body = Encoding.ASCII.GetBytes(string.Join("\n", lines));

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("master settings stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string request = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    Console.WriteLine(request);
                    bool found = request.StartsWith("GET ") && request.Contains("/lfsmail/master_mysql.dat ");
                    string head = (found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Type: text/plain\r\nContent-Length: " +
                                  (found ? body.Length : 0) + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    if (found)
                        stream.Write(body, 0, body.Length);
                }
            }
        }
    }
}
