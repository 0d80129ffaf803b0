// Stand-in for the conversion service at Program.IP, which logs into the outside bookkeeping
// services and can't be had here. It is no rebuild: it answers every GET from the data files
// under data\<etype>\ and builds no reply in code.
//   users.txt                      loginname<TAB>loginpwd[<TAB>entno], one user a line
//   same.txt                       optional: the folder (etype) whose data this etype reads
//   verify.txt                     optional: /login then takes only the code last handed out
//                                  by /getverifypic from the folder named here
//   verify\<code>.<ext>            pictures of codes; /getverifypic hands out one of them
//   <endpoint>[@key=value...].<ext> the reply of /<endpoint>; the file whose key=value pairs all
//                                  match the request's query and that names the most pairs wins
// A wrong name, password, entno or code answers 555; an unknown etype or endpoint answers 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ConvService
{
    public class Service
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataDir;
        private readonly Random random = new Random();
        /// <summary>The code last handed out by each pictures folder.</summary>
        public readonly Dictionary<string, string> LastCode = new Dictionary<string, string>();

        public Service(string prefix, string dataDir)
        {
            this.dataDir = dataDir;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }
            int status = 200;
            byte[] body;
            string file = null;
            try
            {
                file = Answer(ctx.Request, out status);
                body = file == null ? Encoding.UTF8.GetBytes(status.ToString()) : File.ReadAllBytes(file);
            }
            catch (Exception ex)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(ex.Message);
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = ContentType(file);
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        private static string ContentType(string file)
        {
            switch (file == null ? "" : Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".gif": return "image/gif";
                default: return "text/plain; charset=utf-8";
            }
        }

        /// <summary>
        /// Gives the data file that answers the request, or null with the status to send
        /// ("555" is sent as the body of a refused login).
        /// </summary>
        private string Answer(HttpListenerRequest request, out int status)
        {
            string endpoint = request.Url.AbsolutePath.Trim('/').Split('/').Last();
            Dictionary<string, string> query = ParseQuery(request.Url.Query);
            string etype;
            query.TryGetValue("etype", out etype);
            string folder = Folder(etype);
            status = 404;
            if (folder == null) return null;
            if (endpoint == "getverifypic")
            {
                string[] pics = Directory.Exists(Path.Combine(folder, "verify")) ? Directory.GetFiles(Path.Combine(folder, "verify")) : new string[0];
                if (pics.Length == 0) return null;
                string pic = pics[random.Next(pics.Length)];
                lock (LastCode) LastCode[Path.GetFileName(folder)] = Path.GetFileNameWithoutExtension(pic);
                status = 200;
                return pic;
            }
            if (endpoint == "login" && !LoginAllowed(folder, query))
            {
                status = 200;
                return Path.Combine(dataDir, "refused.txt");
            }
            string best = null;
            int bestCount = -1;
            foreach (string file in Directory.GetFiles(folder))
            {
                string[] parts = Path.GetFileNameWithoutExtension(file).Split('@');
                if (parts[0] != endpoint) continue;
                bool match = true;
                for (int i = 1; i < parts.Length && match; i++)
                {
                    int eq = parts[i].IndexOf('=');
                    string value;
                    match = eq > 0 && query.TryGetValue(parts[i].Substring(0, eq), out value) && value == parts[i].Substring(eq + 1);
                }
                if (match && parts.Length > bestCount)
                {
                    best = file;
                    bestCount = parts.Length;
                }
            }
            if (best != null) status = 200;
            return best;
        }

        private string Folder(string etype)
        {
            if (string.IsNullOrEmpty(etype) || etype.IndexOfAny(new[] { '/', '\\', '.' }) >= 0) return null;
            string folder = Path.Combine(dataDir, etype);
            if (!Directory.Exists(folder)) return null;
            string same = Path.Combine(folder, "same.txt");
            if (File.Exists(same)) folder = Path.Combine(dataDir, File.ReadAllText(same).Trim());
            return folder;
        }

        private bool LoginAllowed(string folder, Dictionary<string, string> query)
        {
            string verify = Path.Combine(folder, "verify.txt");
            if (File.Exists(verify))
            {
                string code;
                lock (LastCode) LastCode.TryGetValue(File.ReadAllText(verify).Trim(), out code);
                if (code == null || Get(query, "verifycode") != code) return false;
            }
            string users = Path.Combine(folder, "users.txt");
            if (!File.Exists(users)) return false;
            foreach (string line in File.ReadAllLines(users, Encoding.UTF8))
            {
                string[] user = line.Split('\t');
                if (user.Length >= 2 && user[0] == Get(query, "loginname") && user[1] == Get(query, "loginpwd")
                    && (user.Length < 3 || user[2] == Get(query, "entno")))
                    return true;
            }
            return false;
        }

        private static string Get(Dictionary<string, string> query, string key)
        {
            string value;
            return query.TryGetValue(key, out value) ? value : "";
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        /// <summary>
        /// ConvService.exe [port [data folder]]: listens on 127.0.0.1 until the process ends.
        /// </summary>
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8000";
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            Service service = new Service("http://127.0.0.1:" + port + "/", data);
            service.Start();
            Console.WriteLine("ConvService: http://127.0.0.1:" + port + "/ data " + data);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
