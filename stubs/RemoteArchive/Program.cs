// Stand-in for the remote archive behind remoteDocUrl and remoteCliUrl (the real one can't be had
// here). It listens on loopback, stores every document and customer it receives, one line each,
// in a text file, and answers a GET on the document address with no query with the highest
// NUMERO stored so far.
// Use: RemoteArchive.exe <prefix, e.g. http://127.0.0.1:8090/> <data file>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace RemoteArchive
{
    public static class Program
    {
        static string dataFile;

        public static void Main(string[] args)
        {
            dataFile = args[1];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("RemoteArchive on {0}, data in {1}", args[0], dataFile);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string answer = handle(ctx.Request.Url);
                byte[] body = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "text/plain";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        static string handle(Uri url)
        {
            // The last part of the path names the kind: "docs" or "clienti".
            string kind = url.AbsolutePath.TrimEnd('/').EndsWith("clienti") ? "CLI" : "DOC";
            string query = url.Query.TrimStart('?');
            if (query == "")
                return kind == "DOC" ? maxNumero().ToString() : "";
            lock (typeof(Program))
                File.AppendAllText(dataFile, kind + "\t" + query + Environment.NewLine);
            return "OK";
        }

        static int maxNumero()
        {
            int max = 0;
            if (!File.Exists(dataFile))
                return max;
            foreach (string line in File.ReadAllLines(dataFile))
            {
                int numero;
                string[] parts = line.Split('\t');
                if (parts[0] == "DOC" && int.TryParse(HttpUtility.ParseQueryString(parts[1])["NUMERO"], out numero) && numero > max)
                    max = numero;
            }
            return max;
        }
    }
}
