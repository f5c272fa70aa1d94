/*
 * Runs Job.aspx through Mono's ASP.NET runtime in a separate application domain, with no network
 * port, and returns the page's status, headers and body to the caller's domain. Run creates one
 * PageHost in the hosting domain on first use and calls Serve on it through a remoting proxy.
 * Serve hands a Request to HttpRuntime and waits for EndOfRequest. Request collects the response
 * into a PageResult, which is serializable so it crosses back by value. JobPage reads ?job=, binds
 * the named static method and writes what it returns.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

namespace Tests
{
    /// <summary>What a page sent back.</summary>
    [Serializable]
    public class PageResult
    {
        public int Status;
        public string Headers = "";
        public string Body = "";
    }

    /// <summary>
    /// Serves tests/web (built to web/ beside the tests) inside Mono's ASP.NET runtime, in its own
    /// application domain, without a port: Job.aspx runs the static method named by ?job=.
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        /// <summary>
        /// Proxy to the instance in the hosting domain, made by the first Run and reused by every
        /// later call; the lock in Run guards it.
        /// </summary>
        private static PageHost host;

        public static string WebDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web"); }
        }

        /// <summary>Runs job(page), a public static method of type, on a page served with query and cookies.</summary>
        public static PageResult Run(Type type, string job, string query = "", string cookies = null)
        {
            lock (typeof(PageHost))
            {
                if (host == null)
                {
                    // CreateApplicationHost builds a new application domain rooted at WebDir under
                    // virtual path "/", creates PageHost there and returns a proxy to it.
                    host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", WebDir);
                }
                // For example Run(typeof(PageTests), "Query", "a=1&b=2") serves
                // "job=Tests.PageTests.Query&a=1&b=2"; an empty query adds no ampersand.
                var result = host.Serve("job=" + type.FullName + "." + job + (query == "" ? "" : "&" + query), cookies);
                if (result.Status >= 500)
                {
                    // Error pages become the exception message: the text from the <div id="main">
                    // marker on, with tags stripped and entities decoded. When the marker is
                    // absent, IndexOf gives -1, Math.Max clamps it to 0 and the whole body is
                    // used.
                    throw new InvalidOperationException(WebUtility.HtmlDecode(Regex.Replace(result.Body.Substring(Math.Max(0, result.Body.IndexOf("<div id=\"main\">"))), "<[^>]*>", "")));
                }
                return result;
            }
        }

        public PageResult Serve(string query, string cookies)
        {
            var request = new Request(query, cookies);
            HttpRuntime.ProcessRequest(request);
            // Blocks until EndOfRequest signals Done, at most 60 seconds, before the collected
            // bytes are decoded as UTF-8.
            request.Done.WaitOne(TimeSpan.FromSeconds(60));
            request.Result.Body = Encoding.UTF8.GetString(request.Body.ToArray());
            return request.Result;
        }

        public override object InitializeLifetimeService()
        {
            // A null lease keeps the proxy held in host alive for the life of the domain, so it
            // does not expire between tests.
            return null;
        }

        private class Request : SimpleWorkerRequest
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public readonly MemoryStream Body = new MemoryStream();
            public readonly PageResult Result = new PageResult();
            private readonly string cookies;

            public Request(string query, string cookies) : base("Job.aspx", query, TextWriter.Null)
            {
                this.cookies = cookies;
            }

            public override string GetKnownRequestHeader(int index)
            {
                // A null cookies string sends no Cookie header.
                return index == HeaderCookie ? cookies : base.GetKnownRequestHeader(index);
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Result.Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // Known headers are turned into their names, so every header lands in Headers as
                // one "name: value" line.
                SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                Result.Headers += name + ": " + value + "\n";
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Body.Write(data, 0, length);
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                using (var file = File.OpenRead(filename))
                {
                    file.Position = offset;
                    // A negative length means the rest of the file after offset.
                    var data = new byte[length < 0 ? file.Length - offset : length];
                    file.Read(data, 0, data.Length);
                    Body.Write(data, 0, data.Length);
                }
            }

            public override void EndOfRequest()
            {
                Done.Set();
            }
        }
    }

    /// <summary>The code behind web/Job.aspx.</summary>
    public class JobPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string job = Request.QueryString["job"];
            // For example "Tests.PageTests.Session" splits at the last dot into type
            // "Tests.PageTests" and method "Session". CreateDelegate binds it only if it is a
            // public static method taking a Page and returning a string.
            int dot = job.LastIndexOf('.');
            var run = (Func<Page, string>)Delegate.CreateDelegate(typeof(Func<Page, string>),
                Type.GetType(job.Substring(0, dot)).GetMethod(job.Substring(dot + 1)));
            // The tags let tests find the value among the rest of the page; the value is written
            // as it is, not HTML-encoded.
            Response.Write("<result>" + run(this) + "</result>");
        }
    }
}
