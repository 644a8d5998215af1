/*
 * Decides how the embedded browser treats navigations, external protocol launches and certificate
 * errors by overriding request-handler callbacks. OnBeforeBrowse sorts each URL by the lowercased
 * scheme that GetScheme extracts. Listed denied schemes are cancelled, and standard and browser
 * schemes go to the base handler. Any other scheme is cancelled too, but if it parses as a
 * well-formed absolute URI it is offered to the system's registered application through a prompt
 * on a background task. Certificate errors are answered from a background task that checks
 * per-instance sets of remembered public keys before prompting, then settles the CEF callback.
 */
namespace EmbeddedBrowser.Internal
{
    using EmbeddedBrowser.FromCefSharp.Handler;
    using CefSharp;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Certificate decisions live in instance fields, so remembered choices last only as long as
    /// the handler object a browser was given.
    /// </summary>
    internal sealed class CustomRequestHandler : DefaultRequestHandler
    {
        #region Schemes

        /// <summary>
        /// Schemes that are never navigated to.
        /// </summary>
        private static readonly HashSet<string> DeniedSchemes = new HashSet<string>(new[]
        {
            "hxxp",
            "hxxps",
        });

        /// <summary>
        /// Schemes handled by the browser itself.
        /// </summary>
        private static readonly HashSet<string> BrowserSchemes = new HashSet<string>(new[]
        {
            Uri.UriSchemeHttp,   // http    
            Uri.UriSchemeHttps,  // https   
            Uri.UriSchemeFtp,    // ftp 
            Uri.UriSchemeFile,   // file:// URIs
            "about",             // Default handler for 'about:' urls
            "browserext",
            "bradanex", // Our internal scheme
            "chrome",
            "chrome-extension",
            "data",
            "dummy",             // Used by ILoadableHtml objects to load strings, not intended for public use
            "intent",
            "javascript",        // Execute inline javascript
        });

        /// <summary>
        /// A list of standard schemes
        /// </summary>
        private static readonly HashSet<string> StandardSchemes = new HashSet<string>(new[]
        {
            Uri.UriSchemeHttps,
            Uri.UriSchemeHttp,
            Uri.UriSchemeFile,
            Uri.UriSchemeFtp,
            Uri.UriSchemeGopher,
            Uri.UriSchemeMailto,
            Uri.UriSchemeNetPipe,
            Uri.UriSchemeNetTcp,
            Uri.UriSchemeNews,
            Uri.UriSchemeNntp,
        });

        #endregion Schemes

        #region Methods

        /// <summary>
        /// Returning true cancels the navigation in CEF, so only the branch that calls the base can
        /// let a page load; every other path, including an external launch, leaves the browser
        /// where it is.
        /// </summary>
        public override bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            var scheme = GetScheme(request.Url);
            if (DeniedSchemes.Contains(scheme))
            {
                // This whole set of schemes is not allowed
                return true;
            }

            // Membership in either set is enough; http, https, ftp and file appear in both, so
            // removing one of them from a single list does not change this branch.
            if (StandardSchemes.Contains(scheme) || BrowserSchemes.Contains(scheme))
            {
                // Default behavior for standard supported schemes - let the base determine action
                // or handle internal schemes
                return base.OnBeforeBrowse(browserControl, browser, frame, request, isRedirect);
            }

            // Unknown Schemes - offer to hand it to whatever the system has registered for it
            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out var uri)
                || uri.IsFile
                || uri.IsUnc
                || !Uri.CheckSchemeName(uri.Scheme)
                || !string.Equals(uri.Scheme, scheme, StringComparison.OrdinalIgnoreCase))
            {
                // No prompt is shown when the URL is not a valid absolute URI, is a file or UNC
                // path, has an invalid scheme name, or parses to a scheme other than the one
                // GetScheme read.
                return true;
            }

            // Do this on a separate thread so the prompt does not block the calling thread.
            new System.Threading.Tasks.Task(() => ExternalLaunchPrompt(uri)).Start();
            // The task runs on a pool thread and is not awaited, so the navigation is cancelled
            // before the user answers; any launch happens later, outside the browser.
            return true;
        }

        /// <summary>
        /// Only a Yes result starts the URI; the No and Cancel buttons both end with no action.
        /// </summary>
        private static void ExternalLaunchPrompt(Uri uri)
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine("This page wants to open an external application to handle the following link. Would you like to open it?");
            message.AppendLine();
            message.AppendLine($"Link: {uri.AbsoluteUri}");

            List<Button> buttons = new List<Button>();
            buttons.Add(MessageBoxForm.MakeButton("Open", DialogResult.Yes, true, null));
            buttons.Add(MessageBoxForm.MakeButton("Do Not Open", DialogResult.No, true, "AcceptButton"));
            buttons.Add(MessageBoxForm.MakeButton("Cancel", DialogResult.Cancel, false, "CancelButton"));
            var result = MessageBoxForm.ShowMessageBox(message.ToString(), "Open External Application", buttons, 1, System.Drawing.SystemIcons.Question.ToBitmap());

            if (result == DialogResult.Yes)
            {
                // UseShellExecute hands the absolute URI to the operating system's registered
                // handler for its scheme rather than treating it as an executable path.
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Returning true tells CEF the request will be settled later through callback, which
        /// AcceptCertPrompt does after any prompt closes.
        /// </summary>
        public override bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // Do this on a separate thread so if there is some delay or prompt to allow, we don't block the calling thread.
            new System.Threading.Tasks.Task(() => AcceptCertPrompt(browserControl, browser, errorCode, requestUrl, sslInfo, callback)).Start();
            return true;
        }

        /// <summary>
        /// Both sets hold public-key strings; entries are only ever added, so a decision lasts for
        /// the life of this handler.
        /// </summary>
        private HashSet<string> deniedCerts = new HashSet<string>();
        private HashSet<string> allowedCerts = new HashSet<string>();
        /// <summary>
        /// A remembered key settles the callback with no dialog. Otherwise the user is prompted,
        /// and only the Proceed and Do Not Proceed answers are recorded.
        /// </summary>
        private void AcceptCertPrompt(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            // Check previous user responses before prompting again
            if (deniedCerts.Contains(sslInfo.X509Certificate.GetPublicKeyString()))
            {
                // We already denied this cert, don't bother prompting again.
                callback.Cancel();
                if (!callback.IsDisposed) callback.Dispose();
                return;
            }
            else if (allowedCerts.Contains(sslInfo.X509Certificate.GetPublicKeyString()))
            {
                // We already allow this cert, don't bother prompting again.
                if (!callback.IsDisposed) callback.Continue(true);
                return;
            }

            // Prompt user whether or not they want to continue
            StringBuilder message = new StringBuilder();
            // The status phrase completes the sentence, e.g. Invalid plus DateInvalid reads
            // "...trying to access is Invalid because it has an Invalid Date."
            message.AppendLine($"This site is not secure! The certificate of the page you are trying to access {GetCertStatusString(sslInfo.CertStatus)}. Would you like to proceed anyway?");
            message.AppendLine();
            message.AppendLine("Your choice to proceed will persist for this certificate until the Client is closed.");
            message.AppendLine();
            bool isUri = Uri.TryCreate(requestUrl, UriKind.RelativeOrAbsolute, out var uri);
            message.AppendLine($"Page Url: {(isUri && uri.IsAbsoluteUri ? uri.AbsoluteUri.Split('#')[0].Split('?')[0] : requestUrl)}");
            message.AppendLine();
            message.AppendLine("Certificate Info:");
            message.AppendLine(sslInfo.X509Certificate.ToString());

            List<Button> buttons = new List<Button>();
            buttons.Add(MessageBoxForm.MakeButton("Proceed (not recommended)", DialogResult.Yes, true, null));
            buttons.Add(MessageBoxForm.MakeButton("Do Not Proceed (recommended)", DialogResult.No, true, "AcceptButton"));
            buttons.Add(MessageBoxForm.MakeButton("Cancel", DialogResult.Cancel, false, "CancelButton"));
            var result = MessageBoxForm.ShowMessageBox(message.ToString(), "Certificate Error", buttons, 1, System.Drawing.SystemIcons.Exclamation.ToBitmap());

            // If not already diposed, make user choice
            if (!callback.IsDisposed)
            {
                // Yes and No are stored by public key. Any other result disposes the callback and
                // leaves both sets unchanged, so the next error for that certificate prompts
                // again.
                switch (result)
                {
                    case DialogResult.Yes:
                        allowedCerts.Add(sslInfo.X509Certificate.GetPublicKeyString());
                        callback.Continue(true);
                        break;
                    case DialogResult.No:
                        deniedCerts.Add(sslInfo.X509Certificate.GetPublicKeyString());
                        callback.Cancel();
                        if (!callback.IsDisposed) callback.Dispose();
                        break;
                    default:
                        callback.Dispose();
                        break;
                }
            }
        }

        /// <summary>
        /// "is Invalid" leads when that flag is set, and the other flags follow after " because it
        /// ", separated by commas with "and " before the last. Invalid, Revoked and DateInvalid
        /// give "is Invalid because it is Revoked, and has an Invalid Date". Without Invalid the
        /// list starts directly, and with none of these flags set the result is empty.
        /// </summary>
        private string GetCertStatusString(CertStatus certStatus)
        {
            StringBuilder result = new StringBuilder();
            if ((certStatus & CertStatus.Invalid) != 0) result.Append("is Invalid");

            List<string> statusMessages = new List<string>();
            if ((certStatus & CertStatus.Revoked) != 0) statusMessages.Add("is Revoked");
            if ((certStatus & CertStatus.AuthorityInvalid) != 0) statusMessages.Add("has an Invalid Authority");
            if ((certStatus & CertStatus.CommonNameInvalid) != 0) statusMessages.Add("has an Invalid Common Name");
            if ((certStatus & CertStatus.CTComplianceFailed) != 0) statusMessages.Add("failed Certificate Transparency Complilance");
            if ((certStatus & CertStatus.DateInvalid) != 0) statusMessages.Add("has an Invalid Date");
            if ((certStatus & CertStatus.NameConstraintViolation) != 0) statusMessages.Add("has a Name Contraint Violation");
            if ((certStatus & CertStatus.NonUniqueName) != 0) statusMessages.Add("has a Non-Unique Name");
            if ((certStatus & CertStatus.NoRevocationMechanism) != 0) statusMessages.Add("has No Revocation Mechanism");
            if ((certStatus & CertStatus.PinnedKeyMissing) != 0) statusMessages.Add("is Missing Pinned Key");
            if ((certStatus & CertStatus.RevCheckingEnabled) != 0) statusMessages.Add("has Revocation Checking Enabled");
            if ((certStatus & CertStatus.UnableToCheckRevocation) != 0) statusMessages.Add("is Unable To Check Revocation");
            if ((certStatus & CertStatus.ValidityTooLong) != 0) statusMessages.Add("has Validity that is Too Long");
            if ((certStatus & CertStatus.WeakKey) != 0) statusMessages.Add("has a Weak Key");
            if ((certStatus & CertStatus.WeakSignatureAlgorithm) != 0) statusMessages.Add("has a Weak Signature Algorithm");

            for (int i = 0; i < statusMessages.Count; i++)
            {
                if (i == 0)
                {
                    if (result.Length > 0) result.Append(" because it ");
                }
                else
                {
                    result.Append(", ");
                    if (i == statusMessages.Count - 1) result.Append("and ");
                }
                result.Append(statusMessages[i]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Returning false keeps CEF from passing the URL to the operating system, so in this class
        /// other schemes leave the browser only through the OnBeforeBrowse prompt.
        /// </summary>
        public override bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
        {
            if (!BrowserSchemes.Contains(GetScheme(url)))
            {
                // Some other scheme that is not handled by the application or browser
                return false;
            }

            return base.OnProtocolExecution(browserControl, browser, url);
        }

        /// <summary>
        /// Takes the text before the first colon, or the whole string when there is none:
        /// "about:blank" gives "about", and "localhost" gives "localhost".
        /// </summary>
        private static string GetScheme(string url)
        {
            return url.Split(':')[0].ToLowerInvariant();
        }

        #endregion Methods
    }
}
