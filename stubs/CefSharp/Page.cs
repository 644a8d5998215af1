// Stand-in for CefSharp: a loaded page's script context, in place of Chromium's V8. The page's
// inline scripts, evaluations, bound .NET objects and a minimal XMLHttpRequest run in the Jint
// interpreter; the page's text is its markup without tags.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Runtime.Interop;

namespace CefSharp
{
    internal sealed class Page
    {
        /// <summary>
        /// send finishes the request and calls onload before it returns, and open takes no async
        /// flag; a browser's XMLHttpRequest is asynchronous by default and also fires
        /// readystatechange, which this one never does.
        /// </summary>
        private const string XmlHttpRequestScript = @"(function (send) {
            function XMLHttpRequest() { this.status = 0; this.responseText = ''; this._headers = {}; this._response = {}; }
            XMLHttpRequest.prototype.open = function (method, url) { this._method = method; this._url = url; };
            XMLHttpRequest.prototype.setRequestHeader = function (name, value) { this._headers[name] = value; };
            XMLHttpRequest.prototype.getResponseHeader = function (name) { var value = this._response[name.toLowerCase()]; return value === undefined ? null : value; };
            XMLHttpRequest.prototype.send = function (body) {
                var response = send(this._method, this._url, this._headers, body == null ? null : String(body));
                this.status = response.status; this.statusText = response.statusText; this.responseText = response.body; this._response = response.headers;
                if (this.onload) { this.onload(); }
            };
            return XMLHttpRequest;
        })";

        /// <summary>
        /// Scripts with a src attribute are skipped, so external scripts never run, unlike
        /// Chromium, which fetches and runs them.
        /// </summary>
        private static readonly Regex InlineScripts = new Regex(@"<script(?![^>]*\bsrc=)[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Markup = new Regex(@"<(script|style)[^>]*>.*?</\1>|<[^>]*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        private readonly BrowserCore _browser;
        private readonly string _address;
        private readonly Deadline _deadline = new Deadline();
        private readonly Engine _engine;

        /// <summary>Makes the page's script context with the browser's bound objects, then runs its inline scripts.</summary>
        public Page(BrowserCore browser, string address, string html)
        {
            _browser = browser;
            _address = address;
            _engine = new Engine(options => options.Constraint(_deadline));
            _engine.SetValue("XMLHttpRequest", _engine.Invoke(_engine.Evaluate(XmlHttpRequestScript), new ClrFunction(_engine, "send", Send)));
            foreach (var binding in browser.Bindings.ToList())
            {
                _engine.SetValue(binding.Key, Bind(binding.Value.Item1, binding.Value.Item2));
            }

            Text = Regex.Replace(WebUtility.HtmlDecode(Markup.Replace(html, " ")), @"\s+", " ").Trim();
            foreach (Match script in InlineScripts.Matches(html))
            {
                Run(() => _engine.Evaluate(script.Groups[1].Value), null);
            }
        }

        public string Text { get; private set; }

        /// <summary>Runs inline script; a Promise it answers is awaited.</summary>
        public JavascriptResponse Evaluate(string script, TimeSpan? timeout)
        {
            return Run(() => _engine.Evaluate(script), timeout);
        }

        /// <summary>Calls the function the expression names with the arguments.</summary>
        public JavascriptResponse Call(string methodName, object[] args, TimeSpan? timeout)
        {
            return Run(() => _engine.Invoke(_engine.Evaluate(methodName), args), timeout);
        }

        private JavascriptResponse Run(Func<JsValue> script, TimeSpan? timeout)
        {
            lock (_engine)
            {
                var previous = _deadline.Until;
                if (timeout.HasValue)
                {
                    _deadline.Until = DateTime.UtcNow + timeout.Value;
                }
                try
                {
                    return new JavascriptResponse { Success = true, Result = ToClr(script().UnwrapIfPromise()) };
                }
                catch (Exception e)
                {
                    return new JavascriptResponse { Success = false, Message = e.Message };
                }
                finally
                {
                    _deadline.Until = previous;
                }
            }
        }

        /// <summary>Numbers come back as int when whole, as V8 gives them to CefSharp.</summary>
        private static object ToClr(JsValue value)
        {
            var result = value.ToObject();
            if (result is double number && number == Math.Floor(number) && Math.Abs(number) <= int.MaxValue)
            {
                return (int)number;
            }
            return result;
        }

        #region Bound objects

        /// <summary>
        /// The object's public methods, camelCased as CefSharp names them for pages; an async object's
        /// methods answer Promises.
        /// </summary>
        private JsValue Bind(object target, bool isAsync)
        {
            var bound = new JsObject(_engine);
            // Only methods are bound; properties, which CefSharp also binds for a non-async
            // object, are left out.
            var methods = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(method => method.DeclaringType != typeof(object) && !method.IsSpecialName);
            foreach (var overloads in methods.GroupBy(method => method.Name))
            {
                var name = char.ToLowerInvariant(overloads.Key[0]) + overloads.Key.Substring(1);
                var candidates = overloads.ToArray();
                bound.Set(name, new ClrFunction(_engine, name, (self, args) => isAsync
                    ? ToPromise(() => Invoke(target, candidates, args))
                    : Invoke(target, candidates, args)));
            }
            return bound;
        }

        private JsValue Invoke(object target, MethodInfo[] candidates, JsValue[] args)
        {
            var method = candidates.FirstOrDefault(candidate => candidate.GetParameters().Length == args.Length) ?? candidates[0];
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length && i < args.Length; i++)
            {
                values[i] = ToParameter(args[i], parameters[i].ParameterType);
            }

            try
            {
                return JsValue.FromObject(_engine, method.Invoke(target, values));
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>A page function becomes an IJavascriptCallback; other values are converted to the parameter's type.</summary>
        private object ToParameter(JsValue arg, Type type)
        {
            if (arg is Function)
            {
                return new JavascriptCallback(this, arg);
            }

            var value = ToClr(arg);
            return value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private JsValue ToPromise(Func<JsValue> call)
        {
            var promise = _engine.Advanced.RegisterPromise();
            try
            {
                promise.Resolve(call());
            }
            catch (Exception e)
            {
                promise.Reject(e.Message);
            }
            return promise.Promise;
        }

        private sealed class JavascriptCallback : IJavascriptCallback
        {
            private static long _lastId;
            private readonly Page _page;
            private readonly JsValue _function;

            public JavascriptCallback(Page page, JsValue function)
            {
                _page = page;
                _function = function;
                Id = Interlocked.Increment(ref _lastId);
            }

            public long Id { get; private set; }
            /// <summary>
            /// IsDisposed and CanExecute are fixed values, so a callback still reports it can run
            /// after its page is replaced, unlike CefSharp, where it can then no longer execute.
            /// </summary>
            public bool IsDisposed { get { return false; } }
            public bool CanExecute { get { return true; } }

            public Task<JavascriptResponse> ExecuteAsync(params object[] parms)
            {
                // Runs on the caller's thread and returns a task that has already completed, where
                // CefSharp sends the call to the render process.
                return Task.FromResult(_page.Run(() => _page._engine.Invoke(_function, parms), null));
            }
        }

        #endregion

        /// <summary>XMLHttpRequest.send: the request goes the way a load does, through the browser.</summary>
        private JsValue Send(JsValue self, JsValue[] args)
        {
            var headers = new NameValueCollection();
            foreach (var header in args[2].AsObject().GetOwnProperties())
            {
                headers.Add(header.Key.ToString(), header.Value.Value.ToString());
            }

            Uri page, target;
            var url = Uri.TryCreate(_address, UriKind.Absolute, out page) && Uri.TryCreate(page, args[1].ToString(), out target)
                ? target.AbsoluteUri
                : args[1].ToString();
            var body = args[3].IsNull() ? null : Encoding.UTF8.GetBytes(args[3].ToString());
            var response = _browser.Send(new BrowserCore.Request(url, args[0].ToString().ToUpperInvariant(), headers, body), CancellationToken.None)
                ?? new BrowserCore.Response { Status = 0, StatusText = string.Empty };

            var responseHeaders = new JsObject(_engine);
            foreach (string name in response.Headers)
            {
                responseHeaders.Set(name.ToLowerInvariant(), response.Headers[name]);
            }
            var result = new JsObject(_engine);
            result.Set("status", response.Status);
            result.Set("statusText", response.StatusText);
            result.Set("body", response.Body);
            result.Set("headers", responseHeaders);
            return result;
        }

        /// <summary>Ends a script that runs past the timeout its caller gave.</summary>
        private sealed class Deadline : Constraint
        {
            public DateTime? Until;

            public override void Check()
            {
                if (DateTime.UtcNow > Until)
                {
                    throw new TimeoutException("The script did not finish within its timeout.");
                }
            }

            public override void Reset()
            {
            }
        }
    }
}
