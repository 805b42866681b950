// Stands in for the web server of the upload services: answers the WCF clients' SOAP 1.1 calls
// (basic HTTP binding, DataContract serialization) at {base}<Name>.svc, takes the engine's
// uploads at {base}hybir/upload and the client's log lines at {base}log, and serves a stand-in of
// the client's installer at {base}download/<region>/ImageUploaderSetup.cmd and plain pages for the
// user guide ({base}help) and the forgotten password ({base}account/forgotpassword).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Torritix.RALVORIA.ImageUploader.Library.Gateway.Service_Proxy;

namespace UploadServices
{
    public class UploadServiceHost : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly Type[] Contracts =
        {
            typeof(IAuthenticationService), typeof(ISettingsService), typeof(IGeoLocationService),
            typeof(IClientDownloadService), typeof(IProjectService)
        };

        private readonly HttpListener _listener = new HttpListener();

        public UploadServiceHost(int port, string userName, string password)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            Service = new UploadService(userName, password, BaseUrl);
            _listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; private set; }

        /// <summary>
        /// The services' data; callers lock it while they read or change it.
        /// </summary>
        public UploadService Service { get; private set; }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            var contract = Contracts.FirstOrDefault(c => path.EndsWith(".svc") && c.Name == "I" + path.Substring(0, path.Length - 4));
            try
            {
                if (contract != null && request.HttpMethod == "POST")
                    HandleSoap(context, contract);
                else if (path == "hybir/upload")
                    HandleUpload(context);
                else if (path.StartsWith("download/") && path.EndsWith("/ImageUploaderSetup.cmd"))
                    Write(context, "application/octet-stream", "@echo off\r\n" +
                        "echo Stand-in of the image uploader's installer, served by the upload services replacement:\r\n" +
                        "echo the client would be updated to version " + Service.CurrentClientVersion + " here. Nothing is installed.\r\n" +
                        "pause\r\n");
                else if (path == "help")
                    Write(context, "text/html; charset=utf-8", "<html><body><h1>Image uploader user guide</h1><p>Language: "
                        + WebUtility.HtmlEncode(request.QueryString["lang"]) + "</p></body></html>");
                else if (path == "account/forgotpassword")
                    Write(context, "text/html; charset=utf-8", "<html><body><h1>Forgot password</h1><p>Country: "
                        + WebUtility.HtmlEncode(request.QueryString["country"]) + ", language: " + WebUtility.HtmlEncode(request.QueryString["lang"]) + "</p></body></html>");
                else if (path == "log" && request.HttpMethod == "POST")
                {
                    string line = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (Service)
                        Service.Log.Add(line);
                }
                else
                    context.Response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                // Other failures, including any exception besides a ServiceFault thrown by an
                // operation, are answered with status 500 and no fault envelope of their own,
                // unlike WCF, which answers an unhandled service exception with a SOAP fault.
                Console.Error.WriteLine("{0} {1}: {2}", request.HttpMethod, path, ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>
        /// POST ?project=guid&amp;name=relative name stores the body; GET ?project=guid lists the
        /// stored names with the SHA-256 of their content, one "name\thash" per line.
        /// </summary>
        private void HandleUpload(HttpListenerContext context)
        {
            Guid project;
            if (!Guid.TryParse(context.Request.QueryString["project"], out project))
            {
                context.Response.StatusCode = 400;
                return;
            }

            if (context.Request.HttpMethod == "POST")
            {
                var content = new MemoryStream();
                context.Request.InputStream.CopyTo(content);
                lock (Service)
                    Service.AddUpload(project, context.Request.QueryString["name"], content.ToArray());
                return;
            }

            string names;
            lock (Service)
                names = string.Join("\n", Service.UploadNames(project).Select(name => name + "\t" + Convert.ToHexString(SHA256.HashData(Service.Uploads[project][name]))));
            Write(context, "text/plain; charset=utf-8", names);
        }

        private static void Write(HttpListenerContext context, string contentType, string text)
        {
            context.Response.ContentType = contentType;
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// Calls the operation named by the body's element with the parameters read from its
        /// children; answers with {op}Response holding {op}Result and the out parameters, or with a
        /// SOAP fault whose code the client's gateways map to their exceptions.
        /// </summary>
        private void HandleSoap(HttpListenerContext context, Type contract)
        {
            XElement operation;
            using (var reader = XmlReader.Create(context.Request.InputStream))
                operation = XElement.Load(reader).Element(Soap + "Body").Elements().First();

            // Picks the operation by the local name of the body's first element and ignores the
            // SOAPAction header, unlike a WCF basic HTTP endpoint, which selects the operation by
            // its action.
            var method = contract.GetMethod(operation.Name.LocalName);
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var element = operation.Element(XName.Get(parameters[i].Name, URLs.ContractNamespace));
                if (!parameters[i].IsOut && element != null)
                    args[i] = Serializer(parameters[i]).ReadObject(element.CreateReader());
            }

            object result;
            try
            {
                lock (Service)
                    result = method.Invoke(Service, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException is ServiceFault)
            {
                var fault = (ServiceFault)ex.InnerException;
                WriteEnvelope(context, 500, writer =>
                {
                    writer.WriteStartElement("s", "Fault", Soap.NamespaceName);
                    writer.WriteStartElement("faultcode");
                    writer.WriteAttributeString("xmlns", "a", null, URLs.ContractNamespace);
                    writer.WriteString("a:" + fault.Code);
                    writer.WriteEndElement();
                    writer.WriteElementString("faultstring", fault.Message);
                    writer.WriteEndElement();
                });
                return;
            }

            WriteEnvelope(context, 200, writer =>
            {
                writer.WriteStartElement(method.Name + "Response", URLs.ContractNamespace);
                if (method.ReturnType != typeof(void))
                    new DataContractSerializer(method.ReturnType, method.Name + "Result", URLs.ContractNamespace).WriteObject(writer, result);
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].IsOut)
                        Serializer(parameters[i]).WriteObject(writer, args[i]);
                }
                writer.WriteEndElement();
            });
        }

        private static DataContractSerializer Serializer(ParameterInfo parameter)
        {
            var type = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
            return new DataContractSerializer(type, parameter.Name, URLs.ContractNamespace);
        }

        private static void WriteEnvelope(HttpListenerContext context, int status, Action<XmlWriter> writeBody)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            using (var writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("s", "Envelope", Soap.NamespaceName);
                writer.WriteStartElement("s", "Body", Soap.NamespaceName);
                writeBody(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
