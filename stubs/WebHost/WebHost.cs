// Stand-in for IIS (Debian's xsp4 does not run on Mono 6.8): serves an ASP.NET site folder on
// 127.0.0.1. The site runs in its own application domain, created by
// ApplicationHost.CreateApplicationHost, with an HttpListener loop inside it. As IIS does, a change
// to web.config restarts the site once the running request has been answered: the loop then stops
// listening and unloads the domain, and a new one is started. (ASP.NET's own file watchers are off:
// under Mono they unload the domain at once, in the middle of the request that wrote web.config.)
//
//   mono WebHost.exe --port 8080 --site folder      (WebHost.exe must also be in folder/bin)
namespace WebHost
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Web;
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
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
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
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => listener.Close();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            string webConfig = Path.Combine(HttpRuntimeInfo.AppPath, "web.config");
            DateTime written = File.GetLastWriteTimeUtc(webConfig);
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // while it waits for a request, a web.config changed by hand restarts the
                    // site too
                    IAsyncResult next = listener.BeginGetContext(null, null);
                    while (!next.AsyncWaitHandle.WaitOne(250) && File.GetLastWriteTimeUtc(webConfig) == written)
                    {
                    }
                    if (File.GetLastWriteTimeUtc(webConfig) != written && !next.IsCompleted)
                    {
                        break;
                    }
                    context = listener.EndGetContext(next);
                }
                catch (Exception)
                {
                    return;
                }
                // one request at a time: Mono's ASP.NET has been seen to corrupt its heap when
                // requests overlap while pages are compiled
                Process(context);
                // the request that changed web.config has been answered: the site restarts
                if (File.GetLastWriteTimeUtc(webConfig) != written)
                {
                    break;
                }
            }
            listener.Close();
            HttpRuntime.UnloadAppDomain();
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
