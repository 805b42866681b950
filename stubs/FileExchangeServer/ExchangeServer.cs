// Stands in for the file-exchange service the phone app talks to: WcfService1's Service1.svc
// operations ListFiles, GetMD5, SendText and ListTexts (answered as DataContract XML of WcfService1's
// contracts) and the pages GetFile.aspx?token&fileId and SendFile.aspx?token. Each token's exchange
// box (files as WcfService1.Files with their MD5, and texts) is kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using WcfService1;

namespace FileExchangeServer
{
    public class ExchangeServer
    {
        public class Box
        {
            public readonly List<Files> Files = new List<Files>();
            public readonly List<string> Texts = new List<string>();
        }

        public readonly ConcurrentDictionary<string, Box> Boxes = new ConcurrentDictionary<string, Box>();
        int lastId;

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://127.0.0.1:8093";
            new ExchangeServer().Start(address).WaitForShutdown();
        }

        Box BoxOf(HttpRequest request) => Boxes.GetOrAdd(request.Query["token"], t => new Box());

        static IResult Xml<T>(T value)
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(T)).WriteObject(stream, value);
            return Results.Bytes(stream.ToArray(), "text/xml");
        }

        /// <summary>Serves on the address (e.g. http://127.0.0.1:8093) until stopped.</summary>
        public WebApplication Start(string address)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add(address);

            app.MapGet("/Service1.svc/ListFiles", (HttpRequest r) =>
            {
                Box box = BoxOf(r);
                lock (box)
                {
                    return Xml(box.Files.Select(f => new FileListModel { Id = f.id, FileName = f.FileName }).ToArray());
                }
            });
            app.MapGet("/Service1.svc/GetMD5", (HttpRequest r, int id) =>
            {
                Box box = BoxOf(r);
                lock (box)
                {
                    return Xml(box.Files.FirstOrDefault(f => f.id == id)?.MD5);
                }
            });
            app.MapGet("/Service1.svc/ListTexts", (HttpRequest r) =>
            {
                Box box = BoxOf(r);
                lock (box)
                {
                    return Xml(box.Texts.ToArray());
                }
            });
            app.MapPost("/Service1.svc/SendText", async (HttpRequest r) =>
            {
                string text = await new StreamReader(r.Body).ReadToEndAsync();
                Box box = BoxOf(r);
                lock (box)
                {
                    box.Texts.Add(text);
                }
                Console.WriteLine("box " + r.Query["token"] + ": text " + text);
            });
            app.MapGet("/GetFile.aspx", (HttpRequest r, int fileId) =>
            {
                Box box = BoxOf(r);
                lock (box)
                {
                    Files file = box.Files.FirstOrDefault(f => f.id == fileId);
                    return file == null ? Results.NotFound() : Results.File(file.File, "application/octet-stream", file.FileName);
                }
            });
            app.MapPost("/SendFile.aspx", async (HttpRequest r) =>
            {
                IFormCollection form = await r.ReadFormAsync();
                Box box = BoxOf(r);
                foreach (IFormFile posted in form.Files)
                {
                    var content = new MemoryStream();
                    await posted.CopyToAsync(content);
                    byte[] bytes = content.ToArray();
                    var file = new Files
                    {
                        id = Interlocked.Increment(ref lastId),
                        token = r.Query["token"],
                        FileName = Path.GetFileName(posted.FileName),
                        File = bytes,
                        MD5 = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(),
                        date = DateTime.Now
                    };
                    lock (box)
                    {
                        box.Files.Add(file);
                    }
                    Console.WriteLine("box " + file.token + ": file " + file.FileName + ", " + file.File.Length + " bytes, MD5 " + file.MD5);
                }
            });

            app.Start();
            Console.WriteLine("File exchange server on " + address);
            return app;
        }
    }
}
