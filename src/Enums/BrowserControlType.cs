namespace EmbeddedBrowser.Enums
{
    public enum BrowserControlType
    {
        /// <summary>
        /// Passed as a parameter for a browser creation call, a BrowserControlType must be defined in the
        /// factory definition. This enum is not inteded to be set as a browser creation factory default.
        /// A user must chose a browser type from the other options, when rendering a control as an enum.
        /// </summary>
        Default = -1,

        /// <summary>
        /// Do not use this flag to create a browser. It is defined for safety only as the default state, 
        /// and is not supported.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Explicit values are Default -1 and Unknown 0, so Offscreen is 1, WinForms 2, Wpf 3;
        /// default(BrowserControlType) is Unknown.
        /// </summary>
        Offscreen,
        WinForms,
        Wpf
    }
}
