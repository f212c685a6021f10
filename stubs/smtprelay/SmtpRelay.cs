// Stand-in for the SMTP relay program (smtprelay.exe) that the SMTP relay manager (048) starts with
// "--config smtprelay.ini" and keeps running. It does the relay's part that the product's web hook
// (111) rests on: reads the ini (listen, hostname, mail_path, webhook_url, webhook_timeout), accepts
// SMTP on each listen address, saves each message as an .eml file in mail_path, posts the envelope
// and the file's path to webhook_url as JSON, and answers the client with the SMTP code and text of
// the hook's verdict. It forwards nothing to the remotes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SmtpRelay
{
    public static class Program
    {
        static readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static int Main(string[] args)
        {
            string config = "smtprelay.ini";
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--config" || args[i] == "-config")
                    config = args[i + 1];
            foreach (string raw in File.ReadAllLines(config))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.Length == 0 || line[0] == ';' || line[0] == '#' || eq <= 0)
                    continue;
                settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            Directory.CreateDirectory(Setting("mail_path", "mail"));

            List<Thread> listeners = new List<Thread>();
            foreach (string address in Setting("listen", "127.0.0.1:25").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = address.LastIndexOf(':');
                IPAddress ip;
                if (colon <= 0 || !IPAddress.TryParse(address.Substring(0, colon).Trim('[', ']'), out ip))
                    continue;
                TcpListener listener = new TcpListener(ip, int.Parse(address.Substring(colon + 1), CultureInfo.InvariantCulture));
                try { listener.Start(); }
                catch (SocketException ex) { Console.Error.WriteLine("listen " + address + ": " + ex.Message); continue; }
                Console.WriteLine("listening on " + address);
                Thread thread = new Thread(() => { while (true) { TcpClient client = listener.AcceptTcpClient(); new Thread(() => Serve(client)) { IsBackground = true }.Start(); } });
                listeners.Add(thread);
                thread.Start();
            }
            if (listeners.Count == 0)
                return 1;
            foreach (Thread thread in listeners)
                thread.Join();
            return 0;
        }

        static string Setting(string key, string fallback)
        {
            string value;
            return settings.TryGetValue(key, out value) && value.Length > 0 ? value : fallback;
        }

        static void Serve(TcpClient client)
        {
            try
            {
                Session(client);
            }
            catch (IOException ex)
            {
                Console.WriteLine("client gone: " + ex.Message);
            }
        }

        static void Session(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                string hostname = Setting("hostname", "localhost.localdomain");
                writer.WriteLine("220 " + hostname + " ESMTP ready");
                string sender = null;
                List<string> recipients = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (verb == "HELO" || verb == "EHLO")
                        writer.WriteLine("250 " + hostname);
                    else if (verb == "MAIL")
                    {
                        sender = Address(line);
                        recipients.Clear();
                        writer.WriteLine("250 2.1.0 OK");
                    }
                    else if (verb == "RCPT")
                    {
                        if (sender == null) { writer.WriteLine("503 5.5.1 MAIL first"); continue; }
                        recipients.Add(Address(line));
                        writer.WriteLine("250 2.1.5 OK");
                    }
                    else if (verb == "DATA")
                    {
                        if (recipients.Count == 0) { writer.WriteLine("503 5.5.1 RCPT first"); continue; }
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        string eml = Path.GetFullPath(Path.Combine(Setting("mail_path", "mail"), Guid.NewGuid().ToString("N") + ".eml"));
                        File.WriteAllText(eml, data.ToString(), Encoding.ASCII);
                        string reply = Verdict(sender, recipients, eml, ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString());
                        Console.WriteLine("message " + eml + " from " + sender + ": " + reply);
                        writer.WriteLine(reply);
                        sender = null;
                        recipients.Clear();
                    }
                    else if (verb == "RSET")
                    {
                        sender = null;
                        recipients.Clear();
                        writer.WriteLine("250 2.0.0 OK");
                    }
                    else if (verb == "NOOP")
                        writer.WriteLine("250 2.0.0 OK");
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 2.0.0 Bye");
                        return;
                    }
                    else
                        writer.WriteLine("502 5.5.2 Command not implemented");
                }
            }
        }

        static string Address(string line)
        {
            int colon = line.IndexOf(':');
            string value = colon < 0 ? string.Empty : line.Substring(colon + 1).Trim();
            int space = value.IndexOf(' ');
            if (space > 0 && value.StartsWith("<"))
                value = value.Substring(0, value.IndexOf('>') + 1);
            return value.Trim('<', '>', ' ');
        }

        /// <summary>Posts the message to the web hook; its SmtpCode and SmtpMessage make the reply.</summary>
        static string Verdict(string sender, List<string> recipients, string eml, string remoteIp)
        {
            string url = Setting("webhook_url", null);
            if (url == null)
                return "250 2.0.0 OK: queued";
            StringBuilder json = new StringBuilder("{\"Sender\":").Append(Json(sender)).Append(",\"Recipients\":[");
            for (int i = 0; i < recipients.Count; i++)
                json.Append(i > 0 ? "," : "").Append(Json(recipients[i]));
            json.Append("],\"EmlFilePath\":").Append(Json(eml)).Append(",\"RemoteIp\":").Append(Json(remoteIp)).Append("}");
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = Seconds(Setting("webhook_timeout", "30s")) * 1000;
                byte[] body = Encoding.UTF8.GetBytes(json.ToString());
                using (Stream s = request.GetRequestStream())
                    s.Write(body, 0, body.Length);
                string answer;
                using (WebResponse response = request.GetResponse())
                using (StreamReader r = new StreamReader(response.GetResponseStream()))
                    answer = r.ReadToEnd();
                Match code = Regex.Match(answer, "\"SmtpCode\"\\s*:\\s*(\\d+)");
                Match text = Regex.Match(answer, "\"SmtpMessage\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                string message = text.Success ? Regex.Unescape(text.Groups[1].Value) : string.Empty;
                string smtpCode = code.Success && code.Groups[1].Value != "0" ? code.Groups[1].Value : "250";
                return message.StartsWith(smtpCode) ? message : (smtpCode + " " + (message.Length > 0 ? message : "OK")).Trim();
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null && (int)response.StatusCode == 400)
                {
                    using (StreamReader r = new StreamReader(response.GetResponseStream()))
                        return "550 5.7.1 Refused by the web hook (400): " + r.ReadToEnd().Replace("\r", " ").Replace("\n", " ");
                }
                return "451 4.3.0 Web hook not available: " + ex.Message;
            }
        }

        static int Seconds(string value)
        {
            Match m = Regex.Match(value, @"^(\d+)\s*([smh]?)$");
            if (!m.Success)
                return 30;
            int n = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            return m.Groups[2].Value == "m" ? n * 60 : m.Groups[2].Value == "h" ? n * 3600 : n;
        }

        static string Json(string value)
        {
            if (value == null)
                return "null";
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in value)
                sb.Append(c == '"' || c == '\\' ? "\\" + c : c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            return sb.Append('"').ToString();
        }
    }
}
