/*
 * Starts listening in the constructor, so a client that connects before the background task
 * reaches AcceptTcpClient is queued rather than refused. The task serves one connection, records
 * every line received, message lines included, and completes when the client sends QUIT or closes;
 * it then stops the listener, so each message needs a new instance.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DBantlr.Tests
{
    // An SMTP listener on this machine for one message: answers the dialogue and keeps what the client said.
    public class SmtpListener
    {
        readonly TcpListener listener;
        public readonly Task<string> Transcript;

        public SmtpListener(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Transcript = Task.Run(() => Converse());
        }

        string Converse()
        {
            StringBuilder said = new StringBuilder();
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                writer.WriteLine("220 localhost");
                string line;
                bool data = false;
                while ((line = reader.ReadLine()) != null)
                {
                    said.AppendLine(line);
                    // Inside DATA nothing is answered until the lone dot line, which ends the
                    // message with 250.
                    if (data)
                    {
                        if (line == ".") { data = false; writer.WriteLine("250 queued"); }
                        continue;
                    }
                    // Only the first word decides the reply; every command but DATA and QUIT gets
                    // 250 OK.
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "DATA") { data = true; writer.WriteLine("354 go on"); }
                    else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 OK");
                }
            }
            listener.Stop();
            return said.ToString();
        }
    }
}
