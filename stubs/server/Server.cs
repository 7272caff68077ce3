// Stand-in for the maker's web server, which can't be had. One small HTTP/1.1 server on 127.0.0.1
// that the program reaches through its proxy setting (http.proxyHost/http.proxyPort). It answers
// by path and by the code/operation parameters of index.php:
//   module site   download_de/module/modules.xml, prices.xml (files of the data folder) and the
//                 module zips built from data/wordlists (ModuleBuilder.cs)
//   update, blog  download_de/module/de_update.xml, blogs.xml and the feeds it lists (files)
//   code=blogs    the per-user feed: an empty <source>
//   code=prgsync  sync: accounts, devices, an upload counter and rows, per account (in memory)
//   code=prgreg   account data stored and given back; the licence part always refuses
//   code=bugreport.php  the posted fields are stored in <data>/received
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInServer
{
    public class Server
    {
        private const int DOWNLOAD_PAGE_ROWS = 200;
        private static readonly string[] BILLING_FIELDS = { "countrycode", "city", "address_1", "address_2", "zip", "company", "taxnumber" };

        private readonly int requestedPort;
        private readonly string dataDir;
        private TcpListener listener;
        private Thread acceptThread;
        private Dictionary<string, byte[]> builtFiles;

        private readonly object stateLock = new object();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private int lastDevId = 0;
        private int receivedCount = 0;

        public int Port { get; private set; }

        public Server(int port, string dataDir)
        {
            this.requestedPort = port;
            this.dataDir = Path.GetFullPath(dataDir);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono StandInServer.exe PORT DATADIR");
                Environment.Exit(2);
            }
            Server server = new Server(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("Stand-in server listening on 127.0.0.1:" + server.Port + ", data folder " + server.dataDir);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Builds the module zips, then listens; port 0 picks a free port (see Port).</summary>
        public void Start()
        {
            builtFiles = ModuleBuilder.buildAll(dataDir);
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(acceptLoop);
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            acceptThread.Join();
        }

        private void acceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return; // Stop() closed the listener
                }
                ThreadPool.QueueUserWorkItem(_ => handle(client));
            }
        }

        private class Request
        {
            public string path; // without the leading '/'
            public Dictionary<string, string> param = new Dictionary<string, string>();

            public string get(string name)
            {
                string value;
                return param.TryGetValue(name, out value) ? value : "";
            }
        }

        private void handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    Request request = readRequest(stream);
                    if (request != null)
                    {
                        respond(stream, request);
                        // The client reads to the end before the socket goes, so no reset cuts the reply.
                        client.Client.Shutdown(SocketShutdown.Send);
                        client.ReceiveTimeout = 5000;
                        while (stream.Read(new byte[512], 0, 512) > 0)
                        {
                        }
                    }
                }
                catch (IOException e)
                {
                    Console.Error.WriteLine("connection lost: " + e.Message);
                }
            }
        }

        private void respond(NetworkStream stream, Request request)
        {
            int status = 200;
            string contentType = "text/xml; charset=utf-8";
            byte[] body;
            try
            {
                body = answer(request, ref status, ref contentType);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                status = 500;
                contentType = "text/plain; charset=utf-8";
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 404 ? " Not Found" : " Error") + "\r\n"
                + "Content-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        // Request line in proxy form ("GET http://host/path?query HTTP/1.1") or origin form
        // ("GET /path?query HTTP/1.1"); the parameters of the query and of a form body are merged.
        private static Request readRequest(NetworkStream stream)
        {
            MemoryStream buffer = new MemoryStream();
            byte[] chunk = new byte[8192];
            int headerEnd = -1;
            while (headerEnd < 0)
            {
                int n = stream.Read(chunk, 0, chunk.Length);
                if (n <= 0)
                {
                    return null;
                }
                buffer.Write(chunk, 0, n);
                headerEnd = indexOf(buffer.GetBuffer(), (int)buffer.Length, "\r\n\r\n");
            }
            byte[] all = buffer.ToArray();
            string[] lines = Encoding.ASCII.GetString(all, 0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            if (requestLine.Length < 2)
            {
                return null;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }

            Request request = new Request();
            string target = requestLine[1];
            int scheme = target.IndexOf("://");
            if (scheme >= 0)
            {
                int slash = target.IndexOf('/', scheme + 3);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            int question = target.IndexOf('?');
            request.path = (question < 0 ? target : target.Substring(0, question)).TrimStart('/');
            if (question >= 0)
            {
                parseForm(target.Substring(question + 1), request.param);
            }

            string lengthStr;
            int contentLength = headers.TryGetValue("Content-Length", out lengthStr) ? int.Parse(lengthStr) : 0;
            if (contentLength > 0)
            {
                string expect;
                if (headers.TryGetValue("Expect", out expect) && expect.ToLowerInvariant().Contains("100-continue"))
                {
                    byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(cont, 0, cont.Length);
                }
                byte[] body = new byte[contentLength];
                int have = Math.Min(all.Length - (headerEnd + 4), contentLength);
                Array.Copy(all, headerEnd + 4, body, 0, have);
                while (have < contentLength)
                {
                    int n = stream.Read(body, have, contentLength - have);
                    if (n <= 0)
                    {
                        return null;
                    }
                    have += n;
                }
                parseForm(Encoding.UTF8.GetString(body), request.param);
            }
            return request;
        }

        private static int indexOf(byte[] data, int length, string pattern)
        {
            for (int i = 0; i + pattern.Length <= length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static void parseForm(string form, Dictionary<string, string> param)
        {
            foreach (string pair in form.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                param[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        private byte[] answer(Request request, ref int status, ref string contentType)
        {
            string code = request.get("code");
            if (code.Length > 0)
            {
                string op = request.get("operation");
                string xml;
                if (code == "prgreg")
                {
                    xml = prgreg(op, request);
                }
                else if (code == "prgsync")
                {
                    xml = prgsync(op, request);
                }
                else if (code == "blogs")
                {
                    xml = "<source></source>";
                }
                else if (code == "bugreport.php")
                {
                    store("bugreport", request);
                    xml = "<result>OK</result>";
                }
                else
                {
                    status = 404;
                    xml = error("Unknown code: " + code);
                }
                return Encoding.UTF8.GetBytes(xml);
            }
            if (request.path == "sync/searchinit.php")
            {
                return new byte[0];
            }

            byte[] built;
            if (builtFiles.TryGetValue(request.path, out built))
            {
                contentType = "application/zip";
                return built;
            }
            // Files of the data folder, apart from the word lists and what the server received.
            string file = Path.GetFullPath(Path.Combine(dataDir, request.path));
            string first = request.path.Split('/')[0];
            if (file.StartsWith(dataDir + Path.DirectorySeparatorChar) && first != "received" && first != "wordlists" && File.Exists(file))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                contentType = ext == ".xml" ? "text/xml; charset=utf-8" : ext == ".html" ? "text/html; charset=utf-8" : ext == ".zip" ? "application/zip" : "application/octet-stream";
                return File.ReadAllBytes(file);
            }
            status = 404;
            contentType = "text/plain; charset=utf-8";
            return Encoding.UTF8.GetBytes("Not found: /" + request.path);
        }

        // ---- received data (error reports, e-mails the program sends) ----

        private void store(string kind, Request request)
        {
            string dir = Path.Combine(dataDir, "received");
            Directory.CreateDirectory(dir);
            string name = kind + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Interlocked.Increment(ref receivedCount) + ".txt";
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in request.param)
            {
                sb.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
            }
            File.WriteAllText(Path.Combine(dir, name), sb.ToString(), new UTF8Encoding(false));
        }

        // ---- accounts and licences (code=prgreg) ----

        private class Account
        {
            public string email, pw, fullname, language, hostlanguage, createdate;
            public Dictionary<string, string> billing = new Dictionary<string, string>();
            public long upId;
            public string emailRandom;
            public Dictionary<int, Device> devices = new Dictionary<int, Device>();
            public Dictionary<string, Row> rows = new Dictionary<string, Row>();
        }

        private static string error(string text)
        {
            return "<error error=\"" + attr(text) + "\"/>";
        }

        // The program's parser does not decode entities in attribute values: only the quote that
        // would end the value is encoded.
        private static string attr(string value)
        {
            return (value ?? "").Replace("\"", "&quot;");
        }

        private string checkAccount(Account account, Request request)
        {
            if (account == null)
            {
                return error("Unknown e-mail address");
            }
            if (account.pw != request.get("pw"))
            {
                return error("Incorrect password");
            }
            return null;
        }

        private string prgreg(string op, Request request)
        {
            lock (stateLock)
            {
                string email = request.get("email");
                Account account;
                accounts.TryGetValue(email, out account);
                string check = checkAccount(account, request);
                switch (op)
                {
                    case "REG_GET_EMAIL":
                        // Unknown e-mail: no <email> and no error, the program then creates the account.
                        if (account == null)
                        {
                            return "<result></result>";
                        }
                        StringBuilder sb = new StringBuilder();
                        sb.Append("<email email=\"" + attr(account.email) + "\" password=\"" + attr(account.pw) + "\" fullname=\"" + attr(account.fullname)
                            + "\" language=\"" + attr(account.language) + "\" hostlanguage=\"" + attr(account.hostlanguage) + "\" createdate=\"" + attr(account.createdate) + "\"/>\n");
                        sb.Append("<billing");
                        foreach (string field in BILLING_FIELDS)
                        {
                            string value;
                            account.billing.TryGetValue(field, out value);
                            sb.Append(" " + field + "=\"" + attr(value) + "\"");
                        }
                        sb.Append("/>");
                        return sb.ToString();
                    case "REG_USER":
                        if (email.Length == 0)
                        {
                            return error("Missing e-mail address");
                        }
                        if (account == null)
                        {
                            account = new Account();
                            account.email = email;
                            account.createdate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            accounts[email] = account;
                        }
                        account.pw = request.get("pw");
                        account.fullname = request.get("fullname");
                        account.language = request.get("language");
                        account.hostlanguage = request.get("hostlanguage");
                        return "<result>OK</result>";
                    case "REG_BILLING":
                        if (check != null)
                        {
                            return check;
                        }
                        foreach (string field in BILLING_FIELDS)
                        {
                            account.billing[field] = request.get(field);
                        }
                        return "<result>OK</result>";
                    case "REG_SEND_EMAIL":
                        if (check != null)
                        {
                            return check;
                        }
                        store("email", request);
                        return "<result>OK</result>";
                    case "REG_LIST":
                        // The stand-in never issues a product number, so the list is always empty.
                        return check ?? "<result></result>";
                    case "REG_ADD_COMPUTER":
                    case "REG_REMOVE_COMPUTER":
                        return check ?? error("Unknown product number: " + request.get("productnumber"));
                    default:
                        return error("Unknown operation: " + op);
                }
            }
        }

        // ---- sync (code=prgsync) ----

        private class Device
        {
            public int id;
            public long ackUpId; // server_up_id of the last sync whose download completed
        }

        private class Row
        {
            public string shortTable, unique;
            public string xml; // the row as uploaded: <c n="col">SQL literal</c>... ; null if never uploaded
            public long upId;
            public int devId;
            public bool deleted;
        }

        private class Session
        {
            public Account account;
            public Device device;
            public long serverUpId;
            public long fromUpId;
        }

        private string prgsync(string op, Request request)
        {
            lock (stateLock)
            {
                if (op == "CONNECT")
                {
                    return syncConnect(request);
                }
                Session session;
                if (!sessions.TryGetValue(request.get("server_up_id_random"), out session) || session.serverUpId.ToString() != request.get("server_up_id"))
                {
                    return error("Unknown synchronization session");
                }
                switch (op)
                {
                    case "UPLOAD":
                    case "DELETE_UPLOAD":
                        foreach (string rowXml in decodeRows(request.get("xml_data")))
                        {
                            string shortTable = tagText(rowXml, "short_table");
                            string unique = tagText(rowXml, "unique");
                            string key = shortTable + "\n" + unique;
                            Row row;
                            if (!session.account.rows.TryGetValue(key, out row))
                            {
                                row = new Row();
                                row.shortTable = shortTable;
                                row.unique = unique;
                                session.account.rows[key] = row;
                            }
                            // A deleted row keeps its last columns: the other devices delete by them.
                            row.deleted = op == "DELETE_UPLOAD";
                            if (!row.deleted)
                            {
                                row.xml = rowXml;
                            }
                            row.upId = session.serverUpId;
                            row.devId = session.device.id;
                        }
                        return "<result>OK</result>";
                    case "DOWNLOAD":
                        return syncDownload(session, request);
                    default:
                        return error("Unknown operation: " + op);
                }
            }
        }

        private string syncConnect(Request request)
        {
            Account account;
            accounts.TryGetValue(request.get("email"), out account);
            if (account == null || account.pw != request.get("pw"))
            {
                return error("Incorrect password");
            }
            if (account.emailRandom == null)
            {
                account.emailRandom = Guid.NewGuid().ToString("N");
            }
            int devId;
            int.TryParse(request.get("dev_id"), out devId);
            long devUpId;
            long.TryParse(request.get("dev_up_id"), out devUpId);
            Device device;
            if (!account.devices.TryGetValue(devId, out device))
            {
                device = new Device();
                device.id = ++lastDevId;
                account.devices[device.id] = device;
            }

            StringBuilder sb = new StringBuilder();
            // dev_up_id -3: restore with delete, the server's rows go and the device uploads all of its own.
            if (devUpId == -3 && request.get("full_upload") != "Y")
            {
                account.rows.Clear();
                sb.Append("<full_upload/>\n");
            }
            Session session = new Session();
            session.account = account;
            session.device = device;
            session.serverUpId = ++account.upId;
            // dev_up_id -2 / -3: restore, the device gets every row.
            session.fromUpId = devUpId < 0 ? 0 : device.ackUpId;
            string random = Guid.NewGuid().ToString("N");
            sessions[random] = session;

            sb.Append("<dev_id>" + device.id + "</dev_id>\n");
            sb.Append("<dev_up_id>" + (devUpId < 0 ? 0 : device.ackUpId) + "</dev_up_id>\n");
            sb.Append("<server_up_id>" + session.serverUpId + "</server_up_id>\n");
            sb.Append("<server_up_id_random>" + random + "</server_up_id_random>\n");
            sb.Append("<email_random>" + account.emailRandom + "</email_random>\n");
            foreach (string shortTable in request.get("all_short_table_names").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int count = account.rows.Values.Count(r => !r.deleted && r.shortTable == shortTable);
                sb.Append("<tablecount short_table=\"" + attr(shortTable) + "\" count=\"" + count + "\"/>\n");
            }
            return sb.ToString();
        }

        // Rows changed since the device's last completed sync, except its own uploads of this
        // session, ordered by (table, unique) and resumed after the last row the client got.
        private string syncDownload(Session session, Request request)
        {
            string lastTable = request.get("last_short_table_name");
            string lastUnique = request.get("last_table_unique_code");
            List<Row> rows = session.account.rows.Values
                .Where(r => r.xml != null && r.upId > session.fromUpId && !(r.devId == session.device.id && r.upId == session.serverUpId))
                .Where(r => lastUnique.Length == 0 || compareKey(r, lastTable, lastUnique) > 0)
                .OrderBy(r => r.shortTable, StringComparer.Ordinal).ThenBy(r => r.unique, StringComparer.Ordinal)
                .ToList();
            StringBuilder sb = new StringBuilder();
            foreach (Row row in rows.Take(DOWNLOAD_PAGE_ROWS))
            {
                sb.Append("<xml_data del=\"" + (row.deleted ? "Y" : "N") + "\">" + Convert.ToBase64String(Encoding.UTF8.GetBytes(row.xml)) + "</xml_data>\n");
            }
            if (rows.Count > DOWNLOAD_PAGE_ROWS)
            {
                sb.Append("<mustcontinue/>\n");
            }
            else
            {
                session.device.ackUpId = Math.Max(session.device.ackUpId, session.serverUpId);
            }
            return sb.Length == 0 ? "<result></result>" : sb.ToString();
        }

        private static int compareKey(Row row, string shortTable, string unique)
        {
            int c = string.CompareOrdinal(row.shortTable, shortTable);
            return c != 0 ? c : string.CompareOrdinal(row.unique, unique);
        }

        // xml_data: rows base64-encoded and joined by '|', the whole base64-encoded again with '+' sent as '.'.
        private static List<string> decodeRows(string xmlData)
        {
            List<string> rows = new List<string>();
            string joined = Encoding.UTF8.GetString(Convert.FromBase64String(xmlData.Replace('.', '+')));
            foreach (string part in joined.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                rows.Add(Encoding.UTF8.GetString(Convert.FromBase64String(part)));
            }
            return rows;
        }

        private static string tagText(string xml, string tag)
        {
            int start = xml.IndexOf("<" + tag + ">");
            int end = start < 0 ? -1 : xml.IndexOf("</" + tag + ">", start);
            if (end < 0)
            {
                return "";
            }
            string text = xml.Substring(start + tag.Length + 2, end - start - tag.Length - 2);
            if (text.StartsWith("<![CDATA[") && text.EndsWith("]]>"))
            {
                return text.Substring(9, text.Length - 12);
            }
            return WebUtility.HtmlDecode(text);
        }
    }
}
