// Stand-in for IIS: the HttpWorkerRequest that gives ASP.NET one HttpListener request.
namespace WebHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Web;

    internal class ListenerWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly string physicalDir;
        private readonly MemoryStream output = new MemoryStream();

        internal ListenerWorkerRequest(HttpListenerContext context, string physicalDir)
        {
            this.context = context;
            this.physicalDir = physicalDir;
        }

        public override string GetUriPath() { return Uri.UnescapeDataString(context.Request.Url.AbsolutePath); }
        public override string GetQueryString() { return context.Request.Url.Query.TrimStart('?'); }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        public override string GetHttpVersion() { return "HTTP/" + context.Request.ProtocolVersion; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return context.Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return context.Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return context.Request.Url.Host; }
        public override string GetAppPath() { return "/"; }
        public override string GetAppPathTranslated() { return physicalDir; }
        public override string GetFilePath() { return GetUriPath(); }
        public override string GetFilePathTranslated() { return MapPath(GetFilePath()); }
        /// <summary>
        /// Path info is always empty in this stub, so a URL such as /page.aspx/more is taken whole
        /// as the file path, while under IIS the trailing /more comes back as path info.
        /// </summary>
        public override string GetPathInfo() { return ""; }
        public override string GetProtocol() { return "http"; }

        public override string MapPath(string virtualPath)
        {
            string relative = (virtualPath ?? "").TrimStart('~').TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(physicalDir, relative);
        }

        public override string GetKnownRequestHeader(int index)
        {
            return context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return context.Request.Headers[name];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            foreach (string name in context.Request.Headers.AllKeys)
            {
                if (GetKnownRequestHeaderIndex(name) < 0)
                {
                    headers.Add(new string[] { name, context.Request.Headers[name] });
                }
            }
            return headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return null; }
        public override bool IsEntireEntityBodyIsPreloaded() { return false; }

        public override int ReadEntityBody(byte[] buffer, int size)
        {
            return context.Request.InputStream.Read(buffer, 0, size);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            switch (index)
            {
                case HeaderContentLength:
                case HeaderTransferEncoding:
                case HeaderConnection:
                case HeaderKeepAlive:
                case HeaderDate:
                    return;
                case HeaderContentType:
                    context.Response.ContentType = value;
                    return;
                case HeaderLocation:
                    context.Response.RedirectLocation = value;
                    return;
                default:
                    context.Response.AppendHeader(GetKnownResponseHeaderName(index), value);
                    return;
            }
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            context.Response.AppendHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            output.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] buffer = new byte[length < 0 ? file.Length - offset : length];
                int read = file.Read(buffer, 0, buffer.Length);
                output.Write(buffer, 0, read);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Output is held in memory until the final flush and then sent with its Content-Length, so
        /// a non-final flush sends nothing to the client here, unlike IIS, which sends buffered
        /// output at each flush.
        /// </summary>
        public override void FlushResponse(bool finalFlush)
        {
            if (finalFlush)
            {
                context.Response.ContentLength64 = output.Length;
                output.WriteTo(context.Response.OutputStream);
                output.SetLength(0);
            }
        }

        public override void EndOfRequest()
        {
            context.Response.Close();
        }
    }
}
