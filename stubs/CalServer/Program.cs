/*
 * Stand-in for the calibration web service, for tests and tries on one machine: on 127.0.0.1 at
 * the port given, answers GET /apiv1/mems/?sn=N with the MEMS_CalValues JSON of serial number N
 * from calvalues.json (or the file given second), and 404 for an unknown serial number.
 *   mono CalServer.exe 8087 [calvalues.json]
 * Point the program's CAL_SERVER_URL setting at http://127.0.0.1:8087/apiv1/mems/.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CalServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calvalues.json");
            JArray calValues = JArray.Parse(File.ReadAllText(file));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/apiv1/mems/");
            listener.Start();
            Console.WriteLine("Listening");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                JToken cal = calValues.FirstOrDefault(c => (string)c["SerialNumber"] == context.Request.QueryString["sn"]);
                byte[] body = Encoding.UTF8.GetBytes(cal == null ? "" : cal.ToString());
                context.Response.StatusCode = cal == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
