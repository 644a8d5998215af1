using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EmbeddedBrowser.Classes;
using EmbeddedBrowser.Interfaces;
using HttpClients;
using Newtonsoft.Json;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The controls share the dialogs (Application.OpenForms) and standard output: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("EmbeddedBrowser.Tests.WinFormsTestFramework", "EmbeddedBrowser.Tests")]

namespace EmbeddedBrowser.Tests
{
    /// <summary>
    /// Mono posts to every WindowsFormsSynchronizationContext through one control, made on the first
    /// thread that installs one. Tests come and go on many threads, so none is installed: an await in
    /// a control goes on on the thread pool.
    /// </summary>
    public sealed class WinFormsTestFramework : XunitTestFramework
    {
        public WinFormsTestFramework(IMessageSink messageSink)
            : base(messageSink)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }
    }

    internal static class Wait
    {
        /// <summary>
        /// Waits until the condition holds, pumping the window messages of this thread's own windows
        /// (only those: Mono's X11 driver races with the dialogs other threads show).
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            // Every wait fails the test after fifteen seconds rather than hanging the run.
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting.");
                // With no form of this thread open, the loop only sleeps and polls.
                if (Dialogs.OpenForms().Any(form => !form.InvokeRequired))
                {
                    Application.DoEvents();
                }
                Thread.Sleep(10);
            }
        }

        public static T For<T>(Task<T> task)
        {
            Until(() => task.IsCompleted);
            // The task has completed, so Result does not block; a faulted task throws here.
            return task.Result;
        }

        /// <summary>Starts a load and waits for its PageLoadEnd.</summary>
        public static void ForLoad(IBrowserControl control, Action start)
        {
            var ended = false;
            EventHandler onEnd = (sender, e) => ended = true;
            // Subscribing before start means a load that ends at once is not missed. Unsubscribing
            // afterwards keeps later loads from touching this flag.
            control.PageLoadEnd += onEnd;
            start();
            Until(() => ended);
            control.PageLoadEnd -= onEnd;
        }

        /// <summary>Waits for the load a new control starts when it initializes.</summary>
        public static T Loaded<T>(T control) where T : IBrowserControl
        {
            // Nothing is started here: this waits for the load the control begins itself. If that
            // load has already ended, it times out.
            ForLoad(control, () => { });
            return control;
        }

        /// <summary>Evaluates inline script that must succeed, and answers its result.</summary>
        public static object Value(IBrowserControl control, string script)
        {
            var response = For(control.EvaluateScriptAsync(null, script));
            Assert.True(response.Success, response.Message);
            return response.Result;
        }
    }

    internal static class Dialogs
    {
        /// <summary>Waits for the message box with the caption, clicks the button, and answers the message.</summary>
        public static string Answer(string caption, string button)
        {
            Form dialog = null;
            // Only a visible form with that exact caption counts.
            Wait.Until(() => (dialog = OpenForms().FirstOrDefault(form => form.Text == caption && form.Visible)) != null);
            string message = null;
            // The text is read on the dialog's own thread through Invoke. A null means it is not
            // ready yet, so it is read again.
            Wait.Until(() => (message = (string)dialog.Invoke((Func<string>)(() => MessageOf(dialog)))) != null);
            // The button is looked for inside the control named "buttonPanel" and matched on its
            // exact text. If no button has that text, First throws.
            dialog.Invoke((Action)(() => dialog.Controls.Find("buttonPanel", true)[0].Controls.Cast<Button>().First(b => b.Text == button).PerformClick()));
            return message;
        }

        private static string MessageOf(Form dialog)
        {
            try
            {
                // The message is the text of the control named "messageBox".
                return dialog.Controls.Find("messageBox", true)[0].Text;
            }
            catch (NullReferenceException)
            {
                return null; // Mono's RichTextBox, laid out again while the dialog opens, can't tell its text yet
            }
        }

        public static IEnumerable<Form> OpenForms()
        {
            try
            {
                // ToList takes a copy, so callers enumerate it while other threads open and close
                // forms.
                return Application.OpenForms.Cast<Form>().ToList();
            }
            catch (InvalidOperationException)
            {
                return Enumerable.Empty<Form>(); // changed by another thread: look again
            }
        }
    }

    /// <summary>
    /// An API client as a library caller writes one: records each request, and answers with its
    /// method, address and body as text/plain, and an X-Handled-By header.
    /// </summary>
    internal sealed class RecordingClient : IHttpClient
    {
        public RecordingClient(string baseAddress)
        {
            BaseAddress = new Uri(baseAddress);
        }

        public Uri BaseAddress { get; private set; }
        public List<string> Requests { get; } = new List<string>();
        /// <summary>
        /// The two defaults differ, so tests can tell whether a DELETE went through DeleteAsync
        /// (200) or SendAsync (201).
        /// </summary>
        public HttpStatusCode Status { get; set; } = HttpStatusCode.Created;
        public HttpStatusCode DeleteStatus { get; set; } = HttpStatusCode.OK;

        public Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            return Answer(Status, "GET " + requestUri);
        }

        public Task<HttpResponseMessage> DeleteAsync(string requestUri)
        {
            return Answer(DeleteStatus, "DELETE " + requestUri);
        }

        public Task<HttpResponseMessage> SendAsync(HttpMethod method, string requestUri, object content)
        {
            var http = content as HttpContent;
            // HttpContent is recorded as its content type and text. Any other object is recorded
            // as JSON: an empty object gives {} and null gives "null".
            var body = http != null ? http.Headers.ContentType + " " + http.ReadAsStringAsync().Result : JsonConvert.SerializeObject(content);
            return Answer(Status, method + " " + requestUri + " " + body);
        }

        private Task<HttpResponseMessage> Answer(HttpStatusCode status, string request)
        {
            // Requests can arrive on several threads at once.
            lock (Requests)
            {
                Requests.Add(request);
            }
            // The body echoes the recorded request, so the page sees exactly what the client
            // received.
            var response = new HttpResponseMessage(status) { Content = new StringContent(request, Encoding.UTF8, "text/plain") };
            response.Headers.Add("X-Handled-By", BaseAddress.Host);
            return Task.FromResult(response);
        }

        /// <summary>Sends an XMLHttpRequest from the control's page; answers status, type, X-Handled-By and text.</summary>
        public static string Xhr(IBrowserControl control, string method, string url, string contentType = null, string body = null)
        {
            // The method, address and content type go between single quotes as they are, so they
            // must not contain one. The body is JSON-serialized, which makes it a script string
            // literal.
            var script = "var x = new XMLHttpRequest(); x.open('" + method + "', '" + url + "');"
                + (contentType == null ? "" : " x.setRequestHeader('Content-Type', '" + contentType + "');")
                + " x.send(" + (body == null ? "" : JsonConvert.SerializeObject(body)) + ");"
                + " [x.status, x.getResponseHeader('Content-Type'), x.getResponseHeader('X-Handled-By'), x.responseText].join(' ');";
            return (string)Wait.Value(control, script);
        }
    }

    /// <summary>
    /// A small HTTP server on 127.0.0.1 serving fixed pages, over https with a self-signed
    /// certificate when it is given one. "/slow" answers after ten seconds.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Url reads back the one chosen.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly IDictionary<string, string> _pages;
        private readonly X509Certificate2 _certificate;

        public LocalServer(IDictionary<string, string> pages, X509Certificate2 certificate = null)
        {
            _pages = pages;
            _certificate = certificate;
            _listener.Start();
            // Stop in Dispose makes AcceptTcpClient throw, which ends this loop.
            Task.Run(() =>
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    // Each connection gets its own task, so a "/slow" request does not hold up the
                    // others.
                    Task.Run(() => Serve(client));
                }
            });
        }

        public string Url(string path)
        {
            return (_certificate == null ? "http" : "https") + "://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + path;
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (_certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(_certificate);
                        stream = ssl;
                    }
                    var reader = new StreamReader(stream);
                    // The path is the second word of the request line, with any query string kept:
                    // "GET /one?x HTTP/1.1" gives "/one?x", which no page matches.
                    var path = reader.ReadLine().Split(' ')[1];
                    // This skips the headers up to the blank line; a request body is never read.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    if (path == "/slow")
                    {
                        Thread.Sleep(10000);
                    }

                    string page;
                    var found = _pages.TryGetValue(path, out page);
                    // A missing page answers 404 with an empty body.
                    var body = Encoding.UTF8.GetBytes(page ?? string.Empty);
                    // Content-Length counts UTF-8 bytes, not characters, so "café" is 5. The
                    // connection closes after one answer.
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (found ? "200 OK" : "404 Not Found")
                        + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                    stream.Flush();
                }
                catch (Exception)
                {
                    // the browser went away: a stopped load, or a refused certificate
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        /// <summary>A self-signed certificate for localhost, made with the openssl command.</summary>
        public static readonly Lazy<X509Certificate2> SelfSignedCertificate = new Lazy<X509Certificate2>(() =>
        {
            // Lazy makes the certificate once per run, in a folder of its own.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // -nodes leaves the key unencrypted, so the export below needs no input password.
            OpenSsl(folder, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=localhost");
            OpenSsl(folder, "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:test -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            // The password must match the -passout of the export.
            return new X509Certificate2(Path.Combine(folder, "cert.pfx"), "test");
        });

        private static void OpenSsl(string folder, string arguments)
        {
            var info = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // Standard error is drained before WaitForExit, so the process cannot stall on a
                // full pipe.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }
    }

    /// <summary>An object a caller binds into pages.</summary>
    public sealed class Calculator
    {
        public int Add(int a, int b)
        {
            return a + b;
        }

        public IJavascriptCallback Callback { get; private set; }

        /// <summary>
        /// The page's function is kept so the test can call it back later through Callback.
        /// </summary>
        public void Subscribe(object callback)
        {
            Callback = new JavascriptCallback(callback);
        }
    }
}
