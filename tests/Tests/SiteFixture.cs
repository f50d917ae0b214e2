using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the example site with the README's start command (start.sh) on its own ports, SQL
    /// Server stand-in 14331 and web host 8081, in a fresh folder with a fresh database; and makes
    /// the test folder an ASP.NET application on the same database. Run executes a test's body
    /// in that application's domain, as the web host runs the site.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        internal const string Site = "http://127.0.0.1:8081";
        private readonly Process start;
        private readonly SiteHost host;

        public SiteFixture()
        {
            RunDirectory = Path.Combine(Path.GetTempPath(), "branoro-tests-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(RepositoryRoot, "start.sh"));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["SQL_PORT"] = "14331";
            info.EnvironmentVariables["WEB_PORT"] = "8081";
            info.EnvironmentVariables["RUN_DIR"] = RunDirectory;
            info.EnvironmentVariables["NO_BUILD"] = "1";
            start = Process.Start(info);
            for (int i = 0; start.StandardOutput.ReadLine() is string line && !line.StartsWith("The example site runs at"); i++)
            {
            }
            host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// The folder that start.sh lays the site out in (site/ and the database).
        /// </summary>
        internal string RunDirectory { get; private set; }

        /// <summary>
        /// Runs the body (a static method or a lambda that captures nothing) in the test folder's
        /// application domain.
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
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit(10000);
            Directory.Delete(RunDirectory, true);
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
    /// Lives in the test folder's application domain and runs the tests' bodies there.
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
