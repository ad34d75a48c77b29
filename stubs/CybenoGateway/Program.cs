// Stand-in for the SMS gateway, which can't be had here: it sends no SMS. It listens on the
// loopback address it is given and takes the form POSTs that CybenoGateway.SendMessage sends;
// with the right login and password it appends "<to><TAB><message>" to the outbox file and
// answers OK, otherwise it answers an error text.
// Usage: CybenoGateway.exe <http://127.0.0.1:port/> <login> <password> <outbox file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Cybeno.SMS.Gateway {
    static class Program {
        static void Main(string[] args) {
            if (args.Length != 4) {
                Console.Error.WriteLine("Usage: CybenoGateway.exe <http://127.0.0.1:port/> <login> <password> <outbox file>");
                Environment.Exit(2);
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true) {
                HttpListenerContext context = listener.GetContext();
                string answer = Handle(context.Request, args[1], args[2], args[3]);
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static string Handle(HttpListenerRequest request, string login, string password, string outbox) {
            string data;
            using (StreamReader sr = new StreamReader(request.InputStream)) data = sr.ReadToEnd();
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in data.Split('&')) {
                int i = pair.IndexOf('=');
                if (i > 0) form[pair.Substring(0, i)] = Uri.UnescapeDataString(pair.Substring(i + 1));
            }
            foreach (string field in new[] { "TM_ACTION", "TM_LOGIN", "TM_PASSWORD", "to", "message" }) {
                if (!form.ContainsKey(field) || form[field].Length == 0) return "ERROR: missing field " + field;
            }
            if (form["TM_LOGIN"] != login || form["TM_PASSWORD"] != password) return "ERROR: wrong login or password";
            File.AppendAllText(outbox, form["to"] + "\t" + form["message"].Replace("\n", " ") + Environment.NewLine);
            return "OK";
        }
    }
}
