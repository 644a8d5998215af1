/*
 * Holds settable HTML text, its text encoding and a Url.
 */
using System;
using System.Text;

namespace EmbeddedBrowser.Interfaces {

    public interface ILoadableHtml {
        Uri Url { get; set; }
        string Html { get; set; }
        Encoding HtmlTextEncoding { get; set; }
    }
}
