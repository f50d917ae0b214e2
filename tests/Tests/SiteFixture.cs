using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on port 14331 with a fresh database of the example site (as
    /// start.sh makes it), and the test folder as an ASP.NET application (it holds the site's
    /// web.config, Default.aspx, views and bin folder), for the tests of the "site" collection.
    /// Run executes a test's body in that application's domain, as the web host runs the site.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        internal const int SqlPort = 14331;
        private readonly Process server;
        private readonly SiteHost host;

        public SiteFixture()
        {
            string root = RepositoryRoot;
            string db = Path.Combine(Path.GetTempPath(), "branoro-tests-" + Guid.NewGuid().ToString("N") + ".db");
            List<string> args = new List<string> { Path.Combine(root, "stubs/SqlServer/bin/SqlServer.dll"), "--port", SqlPort.ToString(), "--db", db, "--init" };
            args.Add(Path.Combine(root, "stubs/DotNetNuke/sql/Schema.sql"));
            args.Add(Path.Combine(root, "stubs/ModuleData/sql/ModuleTables.sql"));
            args.Add(Path.Combine(root, "001_branoRoDNNModules/sql/Tables.sql"));
            args.Add(Path.Combine(root, "example/Data.sql"));
            args.Add("--procedures");
            foreach (string part in Directory.GetDirectories(root, "00*"))
            {
                if (Directory.Exists(Path.Combine(part, "sql/procedures")))
                {
                    args.Add(Path.Combine(part, "sql/procedures"));
                }
            }
            ProcessStartInfo start = new ProcessStartInfo("dotnet", string.Join(" ", args.ToArray()));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", SqlPort))
                    {
                    }
                    host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", AppDomain.CurrentDomain.BaseDirectory);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new InvalidOperationException("The SQL Server stand-in did not start");
        }

        /// <summary>
        /// Runs the body (a static method or a lambda that captures nothing) in the site's domain.
        /// </summary>
        internal void Run(Action body)
        {
            string error = host.Invoke(body.Method.DeclaringType.AssemblyQualifiedName, body.Method.Name);
            if (error != null)
            {
                throw new Xunit.Sdk.XunitException(error);
            }
        }

        internal static string RepositoryRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "branoRo.UrlMaster.slnx")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
                }
                return dir;
            }
        }

        /// <summary>
        /// Makes the url the current request (with a session), as the web host would.
        /// </summary>
        internal static HttpContext Request(string url)
        {
            Uri uri = new Uri(url);
            HttpContext context = new HttpContext(new TestWorkerRequest(uri));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            return context;
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                server.Kill();
            }
        }

        private class TestWorkerRequest : SimpleWorkerRequest
        {
            private readonly Uri uri;

            internal TestWorkerRequest(Uri uri)
                : base(uri.AbsolutePath.TrimStart('/'), uri.Query.TrimStart('?'), new StringWriter())
            {
                this.uri = uri;
            }

            public override string GetServerName()
            {
                return uri.Host;
            }

            public override int GetLocalPort()
            {
                return uri.Port;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderHost ? uri.Authority : base.GetKnownRequestHeader(index);
            }
        }
    }

    /// <summary>
    /// Lives in the site's application domain and runs the tests' bodies there.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Runs the method; returns the failure, or null when it passed.
        /// </summary>
        public string Invoke(string typeName, string methodName)
        {
            Type type = Type.GetType(typeName, true);
            System.Reflection.MethodInfo method = type.GetMethod(methodName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance);
            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type, true), null);
                return null;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                return ex.InnerException.ToString();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
