// Stand-in for the zendeNex upload service and for the configuration host that pelvaRel asks for
// the device list, written from the clients' calls. One HttpListener answers both:
//   GET  /Mobile/config/wm5devices.xml  the device list (config-devices.xml beside this program)
//   GET  /Mobile/config/null.txt        the statistics ping
//        (every /Mobile/config/ request's query is appended to DATA/config-requests.log)
//   GET  anything else                  200, the client's reachability check
//   POST anything else                  a multipart/form-data sc request of XmlRequestSender
// Accounts and sessions live while it runs; a finished transfer is delivered into DATA/outbox/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace UploadService
{
    public class Account
    {
        public string Password, PhoneNumber, Carrier;
    }

    public class Transfer
    {
        public List<string> Recipients = new List<string>();
        public string Message = "";
        public int NumFiles;
        public List<string> FileIds = new List<string>();
        public Dictionary<string, MemoryStream> Files = new Dictionary<string, MemoryStream>();
        public string CurrentFile;
    }

    public class Service
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataDir;
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, Transfer> _transfers = new Dictionary<string, Transfer>();
        private readonly object _lock = new object();
        private int _deliveries;

        public Service(int port, string dataDir)
        {
            _dataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(Path.Combine(_dataDir, "outbox"));
            _listener.Prefixes.Add("http://*:" + port + "/");
        }

        public string OutboxPath { get { return Path.Combine(_dataDir, "outbox"); } }
        public string ConfigLogPath { get { return Path.Combine(_dataDir, "config-requests.log"); } }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            Service service = new Service(port, args.Length > 1 ? args[1] : "stand-in-data");
            service.Start();
            Console.WriteLine("Stand-in service on port " + port + ", outbox " + service.OutboxPath);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
                }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (path.StartsWith("/Mobile/config/"))
            {
                lock (_lock)
                    File.AppendAllText(ConfigLogPath, path + ctx.Request.Url.Query + "\n");
                if (path == "/Mobile/config/wm5devices.xml")
                    Reply(ctx, 200, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config-devices.xml")), "text/xml");
                else if (path == "/Mobile/config/null.txt")
                    Reply(ctx, 200, new byte[0], "text/plain");
                else
                    Reply(ctx, 404, new byte[0], "text/plain");
                return;
            }
            if (ctx.Request.HttpMethod != "POST")
            {
                Reply(ctx, 200, Encoding.ASCII.GetBytes("OK"), "text/plain");
                return;
            }

            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string boundary = Regex.Match(ctx.Request.ContentType ?? "", "boundary=([^;]+)").Groups[1].Value;
            List<byte[]> parts = SplitParts(body, boundary);
            XmlDocument request = new XmlDocument();
            request.XmlResolver = null;
            request.LoadXml(Encoding.UTF8.GetString(parts[0]).Trim());
            XmlElement command = (XmlElement)request.DocumentElement.SelectSingleNode("*[1]");
            byte[] chunk = parts.Count > 1 ? parts[1] : null;

            string cookie = null;
            string responseXml;
            lock (_lock)
                responseXml = Execute(command, Session(ctx.Request.Headers["Cookie"]), chunk, out cookie);

            StringBuilder text = new StringBuilder();
            string rb = "zendeNexStandIn" + Guid.NewGuid().ToString("N");
            text.Append("Content-Type: multipart/mixed; boundary=" + rb + "\r\n\r\n");
            text.Append("--" + rb + "\r\nContent-Type: text/xml; charset=utf-8\r\n\r\n");
            text.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><sc version=\"" + request.DocumentElement.GetAttribute("version") + "\">");
            text.Append(command.OuterXml + responseXml + "</sc>\r\n--" + rb + "\r\n");
            MemoryStream output = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes(text.ToString());
            output.Write(head, 0, head.Length);
            if (command.LocalName == "fileTransferChunk")
            {
                byte[] partHead = Encoding.ASCII.GetBytes("Content-Type: application/octet-stream\r\nContent-Length: " + chunk.Length + "\r\n\r\n");
                output.Write(partHead, 0, partHead.Length);
                output.Write(chunk, 0, chunk.Length);
                byte[] end = Encoding.ASCII.GetBytes("\r\n--" + rb + "--\r\n");
                output.Write(end, 0, end.Length);
            }
            if (cookie != null)
                ctx.Response.Headers.Add("Set-Cookie", "session=" + cookie + "; Path=/");
            Reply(ctx, 200, output.ToArray(), "multipart/mixed; boundary=" + rb);
        }

        private string Session(string cookieHeader)
        {
            Match m = Regex.Match(cookieHeader ?? "", "session=([0-9a-f]+)");
            return m.Success && _sessions.ContainsKey(m.Groups[1].Value) ? m.Groups[1].Value : null;
        }

        private string Execute(XmlElement command, string session, byte[] chunk, out string newCookie)
        {
            newCookie = null;
            string name = command.LocalName;
            string username = Text(command, "username");
            if (name == "signUp")
            {
                if (_accounts.ContainsKey(username))
                    return Response("501");
                string phone = Text(command, "phoneNumber");
                foreach (Account a in _accounts.Values)
                    if (a.PhoneNumber == phone)
                        return Response("503");
                Account account = new Account();
                account.Password = Text(command, "password");
                account.PhoneNumber = phone;
                account.Carrier = Text(command, "carrier");
                _accounts[username] = account;
                newCookie = NewSession(username);
                return Response("200");
            }
            if (name == "signIn")
            {
                Account account;
                if (!_accounts.TryGetValue(username, out account) || account.Password != Text(command, "password"))
                    return Response("520");
                newCookie = NewSession(username);
                return Response("200");
            }
            if (session == null)
                return Response("520");
            Transfer transfer = _transfers[session];
            switch (name)
            {
                case "signOut":
                    _sessions.Remove(session);
                    _transfers.Remove(session);
                    return Response("200");
                case "initTransfer":
                    transfer = new Transfer();
                    _transfers[session] = transfer;
                    foreach (XmlNode email in command.SelectNodes("destination/email/*"))
                        transfer.Recipients.Add(email.InnerText);
                    transfer.Message = Text(command, "message");
                    transfer.NumFiles = int.Parse(Text(command, "numFiles"));
                    return Response("200");
                case "initFileTransfer":
                    transfer.CurrentFile = Text(command, "fileId");
                    if (!transfer.Files.ContainsKey(transfer.CurrentFile))
                    {
                        transfer.Files[transfer.CurrentFile] = new MemoryStream();
                        transfer.FileIds.Add(transfer.CurrentFile);
                    }
                    return "<initFileTransferResp><respId>" + command.GetAttribute("cmdId") + "</respId><respCode>200</respCode><offset>"
                        + transfer.Files[transfer.CurrentFile].Length + "</offset></initFileTransferResp>";
                case "fileTransferChunk":
                    MemoryStream file = transfer.Files[transfer.CurrentFile];
                    file.Position = long.Parse(Text(command, "offset"));
                    file.Write(chunk, 0, chunk.Length);
                    return Response("200");
                case "endFileTransfer":
                    byte[] hash;
                    using (SHA1 sha = SHA1.Create())
                        hash = sha.ComputeHash(transfer.Files[transfer.CurrentFile].ToArray());
                    return Response(Convert.ToBase64String(hash) == Text(command, "fileHash") ? "200" : "531");
                case "endTransfer":
                    if (transfer.FileIds.Count != transfer.NumFiles)
                        return Response("530");
                    Deliver(transfer, _sessions[session]);
                    _transfers[session] = new Transfer();
                    return Response("200");
            }
            return Response("400");
        }

        private void Deliver(Transfer transfer, string sender)
        {
            string dir = Path.Combine(OutboxPath, DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + (++_deliveries));
            Directory.CreateDirectory(dir);
            foreach (string id in transfer.FileIds)
                File.WriteAllBytes(Path.Combine(dir, Path.GetFileName(id)), transfer.Files[id].ToArray());
            File.WriteAllLines(Path.Combine(dir, "recipients.txt"), transfer.Recipients.ToArray());
            File.WriteAllText(Path.Combine(dir, "message.txt"), transfer.Message);
            File.WriteAllText(Path.Combine(dir, "sender.txt"), sender);
        }

        private string NewSession(string username)
        {
            string token = Guid.NewGuid().ToString("N");
            _sessions[token] = username;
            _transfers[token] = new Transfer();
            return token;
        }

        private static string Response(string code)
        {
            return "<response><respCode>" + code + "</respCode></response>";
        }

        private static string Text(XmlElement command, string child)
        {
            XmlNode node = command.SelectSingleNode(child);
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// The bodies of the multipart parts, in order; a part's body follows its blank line.
        /// </summary>
        private static List<byte[]> SplitParts(byte[] body, string boundary)
        {
            List<byte[]> parts = new List<byte[]>();
            byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, marker, 0);
            while (pos >= 0)
            {
                int start = pos + marker.Length;
                if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-')
                    break;
                int next = IndexOf(body, marker, start);
                if (next < 0)
                    break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int dataStart = headerEnd + 4;
                int dataEnd = next - 2; // the CRLF before the next boundary
                byte[] part = new byte[Math.Max(0, dataEnd - dataStart)];
                Array.Copy(body, dataStart, part, 0, part.Length);
                parts.Add(part);
                pos = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        private static void Reply(HttpListenerContext ctx, int status, byte[] data, string contentType)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }
    }
}
