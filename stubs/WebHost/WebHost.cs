// Stand-in for IIS (Debian's xsp4 does not run on Mono 6.8): serves an ASP.NET site folder on
// 127.0.0.1. The site runs in its own application domain, created by
// ApplicationHost.CreateApplicationHost, with an HttpListener loop inside it; when ASP.NET unloads
// that domain (after a change to web.config) the running request is answered first, then a new one
// is started.
//
//   mono WebHost.exe --port 8080 --site folder      (WebHost.exe must also be in folder/bin)
namespace WebHost
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web.Hosting;

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            string site = ".";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--site")
                {
                    site = args[i + 1];
                }
            }
            site = Path.GetFullPath(site);
            Console.WriteLine("Serving " + site + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                Host host = null;
                try
                {
                    host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
                    host.Start(port);
                    while (host.IsAlive())
                    {
                        Thread.Sleep(500);
                    }
                }
                catch (AppDomainUnloadedException)
                {
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    Thread.Sleep(1000);
                }
                Console.WriteLine("Site restarted");
            }
        }
    }

    /// <summary>
    /// Lives in the site's application domain and hands each request to ASP.NET.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        private readonly object requestLock = new object();
        private HttpListener listener;

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool IsAlive()
        {
            return true;
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException) when (attempt < 20)
                {
                    Thread.Sleep(250);
                }
            }
            // the request that is running (the one that changed web.config) is finished and
            // answered before the domain goes, as IIS lets it finish
            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                lock (requestLock)
                {
                    listener.Close();
                }
            };
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // one request at a time: Mono's ASP.NET has been seen to corrupt its heap when
                // requests overlap while pages are compiled
                lock (requestLock)
                {
                    Process(context);
                }
            }
        }

        private static void Process(HttpListenerContext context)
        {
            try
            {
                System.Web.HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context, HttpRuntimeInfo.AppPath));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.Abort();
            }
        }
    }

    internal static class HttpRuntimeInfo
    {
        internal static string AppPath
        {
            get { return HostingEnvironment.ApplicationPhysicalPath; }
        }
    }
}
