using System.ComponentModel;
using System.Windows.Forms;
using EmbeddedBrowser.Interfaces;

namespace EmbeddedBrowser.WinForms
{
    /// <summary>
    /// A form holding one BrowserControl that fills its client area. Every public constructor
    /// builds the control and passes it to the internal constructor, which does the layout.
    /// </summary>
    public class SimpleBrowser : Form
    {
        #region Private/Protected Members
        private IContainer components;
        #endregion

        #region Public Members
        public BrowserControl Browser { get; private set; }
        #endregion Public Members

        #region Constructors
        /// <summary>
        /// Adds a new BrowserControl, set to "about:Blank" to the form/>
        /// </summary>
        public SimpleBrowser()
            : this(new BrowserControl())
        {
        }
        /// <summary>
        /// Adds a new BrowserControl, set to the desired address/>
        /// </summary>
        /// <param name="address">The address to load in the control.</param>
        public SimpleBrowser(string address)
            : this(new BrowserControl(address))
        {
        }
        /// <summary>
        /// Adds a new BrowserControl, set to the desired ILoadableHTML/>
        /// </summary>
        /// <param name="loadableHtml">The ILoadableHtml object to be loaded.</param>
        public SimpleBrowser(ILoadableHtml loadableHtml)
            : this(new BrowserControl(loadableHtml))
        {
        }
        /// <summary>
        /// Adds a new BrowserControl, set to "about:Blank" to the form and initializes a javascript binding with the specified name and object.
        /// </summary>
        /// <param name="bindingObject">The javascript binding object.</param>
        public SimpleBrowser(IJavascriptBindingObject bindingObject)
            : this(new BrowserControl(bindingObject))
        {
        }
        /// <summary>
        /// Adds a new BrowserControl, set to the desired address and initializes a javascript binding with the specified name and object.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="bindingObject">The javascript binding object.</param>
        public SimpleBrowser(string address, IJavascriptBindingObject bindingObject)
            : this(new BrowserControl(address, bindingObject))
        {
        }
        /// <summary>
        /// Adds a new BrowserControl to the form, set to the specified loadable, and initializes a javascript binding with the specified name and object.
        /// </summary>
        /// <param name="loadableHtml">The ILoadableHtml object to be loaded.</param>
        /// <param name="bindingObject">The javascript binding object.</param>
        public SimpleBrowser(ILoadableHtml loadableHtml, IJavascriptBindingObject bindingObject)
            : this(new BrowserControl(loadableHtml, bindingObject))
        {
        }
        internal SimpleBrowser(BrowserControl browser)
        {
            Browser = browser;
            // Fill keeps the control sized to the client area, starting at the 784 by 562 set in
            // InitializeComponent and following every resize.
            Browser.Dock = DockStyle.Fill;

            InitializeComponent();

            // Added after InitializeComponent, so the form's scaling and size are already set and
            // the control stays outside the designer block.
            Controls.Add(Browser);
        }
        #endregion Constructors

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Nothing in InitializeComponent creates components, so here it stays null and this
            // branch does not run.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The browser control is a child in Controls, so the base Form disposes it here.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // SimpleBrowser
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(784, 562);
            Name = "SimpleBrowser";
            Text = "Simple Browser";
            ResumeLayout(false);
        }

        #endregion
    }
}
