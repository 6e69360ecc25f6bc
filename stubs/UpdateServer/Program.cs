// Stand-in for the launcher's update server, which can't be had here: a small HTTP server that
// offers one version, made from the contents of a folder, at the addresses the launcher asks.
// Usage: UpdateServer <version> <folder> <update notes>
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace UpdateServer
{
    class Program
    {
        static void Main(string[] args)
        {
            string version = args[0];
            string folder = args[1];
            string updatecontent = args[2];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:80/");
            listener.Start();
            Console.WriteLine("Offering " + version + " from " + folder + " on port 80");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                string path = context.Request.Url.AbsolutePath;
                byte[] body = new byte[0];

                if (path == "/fmodel/fhomeversion")
                {
                    Dictionary<string, string> json = new Dictionary<string, string>();
                    json["version"] = version;
                    json["updatetime"] = Directory.GetLastWriteTime(folder).ToString("yyyy-MM-dd HH:mm");
                    json["updatecontent"] = updatecontent;
                    json["zipurl"] = "http://" + context.Request.UserHostName + "/fhome.zip";
                    body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(json));
                    response.ContentType = "application/json";
                }
                else if (path == "/fhome.zip")
                {
                    string zippath = Path.GetTempFileName();
                    File.Delete(zippath);
                    ZipFile.CreateFromDirectory(folder, zippath);
                    body = File.ReadAllBytes(zippath);
                    File.Delete(zippath);
                    response.ContentType = "application/zip";
                }
                else
                {
                    response.StatusCode = 404;
                }

                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }
    }
}
