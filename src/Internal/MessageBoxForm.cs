/*
 * Shows a modal message box as a WinForms form with a message, an optional icon and a row of
 * buttons. Both ShowMessageBox overloads create and dispose the form, fill it through
 * InitializeValues, and return ShowDialog's result, which comes from the DialogResult of the
 * clicked button or from closing the window. The overload taking standard enums first converts
 * buttons, default button and icon through GetButtonCollection, GetDefaultIndex and GetIconImage.
 * Buttons named 'AcceptButton' and 'CancelButton' become the form's Enter and Escape buttons, and
 * a Shown handler sets focus and widens the form until the buttons fit on one row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace EmbeddedBrowser.Internal
{
    internal class MessageBoxForm : Form
    {
        private IContainer components;
        private FlowLayoutPanel buttonPanel;
        private PictureBox iconBox;
        private Panel imagePanel;
        private Panel messagePanel;
        private RichTextBox messageBox;
        public DialogResult Result = DialogResult.Cancel;

        /// <summary>
        /// The default constructor
        /// </summary>
        internal MessageBoxForm()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Shows a message box using the specified parameters.
        /// <para>
        /// Uses the standard Windows message box type enumerations to specify button combinations and icon choices.</para>
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <param name="buttons">
        /// One of the <see cref="MessageBoxButtons"/> constants.
        /// </param>
        /// <param name="defaultButton">
        /// One of the <see cref="MessageBoxDefaultButton"/> constants.
        /// </param>
        /// <param name="icon">
        /// One of the <see cref="MessageBoxIcon"/> constants.
        /// </param>
        /// <returns>
        /// One of the <see cref="DialogResult"/> constants.
        /// </returns>
        public static DialogResult ShowMessageBox(string message, string caption, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, MessageBoxIcon icon)
        {
            using (var messageBoxForm = new MessageBoxForm())
            {
                messageBoxForm.InitializeValues(message, caption, GetButtonCollection(buttons), GetDefaultIndex(defaultButton), GetIconImage(icon));
                messageBoxForm.BringToFront();
                // ShowDialog blocks until a button with a DialogResult is clicked or the window is
                // closed.
                return messageBoxForm.ShowDialog();
            }
        }

        /// <summary>
        /// Shows a message box using the specified parameters.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="caption">
        /// The caption.
        /// </param>
        /// <param name="buttonCollection">
        /// A collection of <see cref="Button"/> controls that will be displayed at the bottom of the message box.
        /// </param>
        /// <param name="defaultButtonIndex">
        /// The zero-based index of the button within <paramref name="buttonCollection"/> that will start with the focus.
        /// </param>
        /// <param name="custom64x64Icon">
        /// A custom 64x64 <see cref="Image"/>.
        /// </param>
        /// <returns>
        /// A <see cref="DialogResult"/>.
        /// </returns>
        public static DialogResult ShowMessageBox(string message, string caption, IList<Button> buttonCollection, int defaultButtonIndex, Image custom64x64Icon)
        {
            // Buttons passed in become children of the form and are disposed with it when the
            // using block ends, so they cannot be reused in another call.
            using (var messageBoxForm = new MessageBoxForm())
            {
                messageBoxForm.InitializeValues(message, caption, buttonCollection, defaultButtonIndex, custom64x64Icon);
                messageBoxForm.BringToFront();
                return messageBoxForm.ShowDialog();
            }
        }

        private void InitializeValues(string message, string caption, IList<Button> buttonCollection, int defaultIndex, Image bitmap64x64 = null)
        {
            messageBox.Text = message;
            Text = caption;
            if (bitmap64x64 != null)
            {
                // The icon column is the image width plus 40; a 64-pixel image gives 104, and the
                // panel's 10-pixel padding on each side leaves the image centered in the rest.
                imagePanel.Width = bitmap64x64.Width + 40;
                iconBox.Image = bitmap64x64;
            }
            else
            {
                imagePanel.Width = 0;
            }
            if (buttonCollection.Count > 0)
            {
                // buttonPanel flows right to left, so buttons are added from last to first to show
                // them in list order; for Yes, No, Cancel the adds run Cancel, No, Yes and the row
                // reads Yes No Cancel from the left.
                for (int i = buttonCollection.Count; i > 0; i--)
                {
                    var item = buttonCollection[i - 1];
                    buttonPanel.Controls.Add(item);

                    // If several buttons carry the same special name, the one added last, which is
                    // the earliest in the list, wins.
                    if (item.Name == "AcceptButton")
                        AcceptButton = item;

                    if (item.Name == "CancelButton")
                        CancelButton = item;
                }
            }
            else
            {
                // An empty collection still yields one OK button as the Enter button, so the
                // dialog always has a button that closes it.
                Button button = MakeButton("OK", DialogResult.OK);
                buttonPanel.Controls.Add(button);
                AcceptButton = button;
            }
            // Runs when the form is first displayed, using the defaultIndex captured here.
            Shown += (s, e) =>
            {
                // defaultIndex counts from the left in list order while Controls holds the buttons
                // in reverse, so it is mirrored: with Yes, No, Cancel and index 1, Controls[3 - 1
                // - 1] is No. Out-of-range indexes, including the -1 from GetDefaultIndex, fall
                // back to the Enter button, then to the message text.
                if (defaultIndex > -1 && defaultIndex < buttonPanel.Controls.Count)
                {
                    buttonPanel.Controls[buttonPanel.Controls.Count - 1 - defaultIndex].Focus();
                }
                else if (AcceptButton != null)
                {
                    ((Button)AcceptButton).Focus();
                }
                else
                {
                    messageBox.Focus();
                }
                // buttonPanel is auto-sized with a minimum height of 35, so a taller panel means
                // the buttons wrapped; the form grows 10 pixels at a time until they fit or the
                // 800-pixel maximum width is reached.
                while (buttonPanel.Height > 35)
                {
                    if (Width >= MaximumSize.Width) return;
                    Width += 10;
                }
            };
        }

        /// <summary>
        /// Makes a <see cref="Button"/> control to be used in the <see cref="ShowMessageBox(string, string, IList{System.Windows.Forms.Button}, int, Image)">ShowMessageBox</see> methods.
        /// </summary>
        /// <param name="text">
        /// The button text.
        /// </param>
        /// <param name="dialogResult">
        /// The <see cref="DialogResult"/>.
        /// </param>
        /// <param name="autoSize">
        /// Gets or sets whether the button is to size itself to its contents.
        /// </param>
        /// <param name="name">
        /// Gets or sets the name of the <see cref="Button"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Button"/> control.
        /// </returns>
        public static Button MakeButton(string text, DialogResult dialogResult, bool autoSize = false, string name = null)
        {
            // Without a name, the button is named after its result, e.g. DialogResult.Yes gives
            // 'YesButton', which is not one of the special names InitializeValues looks for. A
            // button that is not auto-sized keeps its default size and shows an ellipsis when its
            // text does not fit.
            return new Button()
            {
                Text = text,
                DialogResult = dialogResult,
                AutoSizeMode = AutoSizeMode.GrowOnly,
                AutoSize = autoSize,
                AutoEllipsis = !autoSize,
                Name = string.IsNullOrEmpty(name) ? dialogResult.ToString() + "Button" : name
            };
        }


        /// <summary>
        /// Button1 to Button3 map to 0 to 2; any other value gives -1, which makes the Shown
        /// handler focus the Enter button instead.
        /// </summary>
        private static int GetDefaultIndex(MessageBoxDefaultButton defaultButton)
        {
            var index = -1;
            switch (defaultButton)
            {
                case MessageBoxDefaultButton.Button1:
                    index = 0;
                    break;
                case MessageBoxDefaultButton.Button2:
                    index = 1;
                    break;
                case MessageBoxDefaultButton.Button3:
                    index = 2;
                    break;
            }
            return index;
        }

        /// <summary>
        /// Icons with no case here, such as MessageBoxIcon.None, give null, which hides the icon
        /// column; enum members that share a value with a listed one, such as Warning with
        /// Exclamation, take that case.
        /// </summary>
        private static Bitmap GetIconImage(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                case MessageBoxIcon.Exclamation:
                    return SystemIcons.Exclamation.ToBitmap();
                case MessageBoxIcon.Information:
                    return SystemIcons.Information.ToBitmap();
            }
            return null;
        }

        /// <summary>
        /// Builds the buttons in left-to-right display order and marks at most one as Enter and one
        /// as Escape button. Later assignments overwrite earlier ones, so for YesNoCancel the
        /// Escape button is Cancel rather than No, and for AbortRetryIgnore Retry is Enter, Abort
        /// is Escape and Ignore is neither. A value that matches no branch returns an empty list,
        /// which InitializeValues turns into a single OK button.
        /// </summary>
        private static IList<Button> GetButtonCollection(MessageBoxButtons buttons)
        {
            var buttonCollection = new List<Button>();
            Button affirmButton = null;
            Button cancelButton = null;
            if ((buttons == MessageBoxButtons.OK) || (buttons == MessageBoxButtons.OKCancel))
            {
                affirmButton = MakeButton("Ok", DialogResult.OK);
                buttonCollection.Add(affirmButton);
            }
            if ((buttons == MessageBoxButtons.YesNoCancel) || (buttons == MessageBoxButtons.YesNo))
            {
                affirmButton = MakeButton("Yes", DialogResult.Yes);
                buttonCollection.Add(affirmButton);

                cancelButton = MakeButton("No", DialogResult.No);
                buttonCollection.Add(cancelButton);
            }
            if (buttons == MessageBoxButtons.AbortRetryIgnore)
            {
                cancelButton = MakeButton("Abort", DialogResult.Abort);
                buttonCollection.Add(cancelButton);
            }
            if ((buttons == MessageBoxButtons.AbortRetryIgnore) || (buttons == MessageBoxButtons.RetryCancel))
            {
                affirmButton = MakeButton("Retry", DialogResult.Retry);
                buttonCollection.Add(affirmButton);
            }
            if (buttons == MessageBoxButtons.AbortRetryIgnore)
            {
                buttonCollection.Add(MakeButton("Ignore", DialogResult.Ignore));
            }
            if ((buttons == MessageBoxButtons.OKCancel) || (buttons == MessageBoxButtons.YesNoCancel) || (buttons == MessageBoxButtons.RetryCancel))
            {
                cancelButton = MakeButton("Cancel", DialogResult.Cancel);
                buttonCollection.Add(cancelButton);
            }
            if (affirmButton != null)
                affirmButton.Name = "AcceptButton";
            if (cancelButton != null)
                cancelButton.Name = "CancelButton";
            return buttonCollection;
        }


        [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
        [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code


        /// <summary>
        /// Docked controls are laid out starting from the last one added, so buttonPanel takes the
        /// bottom first, imagePanel takes the left of what remains and messagePanel fills the rest.
        /// The 800 by 600 MaximumSize set here is the limit the widening loop in InitializeValues
        /// stops at.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.iconBox = new System.Windows.Forms.PictureBox();
            this.imagePanel = new System.Windows.Forms.Panel();
            this.messagePanel = new System.Windows.Forms.Panel();
            this.messageBox = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.iconBox)).BeginInit();
            this.imagePanel.SuspendLayout();
            this.messagePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.AutoSize = true;
            this.buttonPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.buttonPanel.Location = new System.Drawing.Point(0, 227);
            this.buttonPanel.MaximumSize = new System.Drawing.Size(0, 70);
            this.buttonPanel.MinimumSize = new System.Drawing.Size(0, 35);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Padding = new System.Windows.Forms.Padding(3);
            this.buttonPanel.Size = new System.Drawing.Size(384, 35);
            this.buttonPanel.TabIndex = 0;
            // 
            // iconBox
            // 
            this.iconBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.iconBox.Location = new System.Drawing.Point(10, 10);
            this.iconBox.Margin = new System.Windows.Forms.Padding(0);
            this.iconBox.Name = "iconBox";
            this.iconBox.Size = new System.Drawing.Size(64, 207);
            this.iconBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.iconBox.TabIndex = 2;
            this.iconBox.TabStop = false;
            // 
            // imagePanel
            // 
            this.imagePanel.Controls.Add(this.iconBox);
            this.imagePanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.imagePanel.Location = new System.Drawing.Point(0, 0);
            this.imagePanel.Margin = new System.Windows.Forms.Padding(0);
            this.imagePanel.Name = "imagePanel";
            this.imagePanel.Padding = new System.Windows.Forms.Padding(10);
            this.imagePanel.Size = new System.Drawing.Size(84, 227);
            this.imagePanel.TabIndex = 3;
            // 
            // messagePanel
            // 
            this.messagePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.messagePanel.Controls.Add(this.messageBox);
            this.messagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messagePanel.Location = new System.Drawing.Point(84, 0);
            this.messagePanel.Margin = new System.Windows.Forms.Padding(0);
            this.messagePanel.Name = "messagePanel";
            this.messagePanel.Padding = new System.Windows.Forms.Padding(10, 20, 10, 10);
            this.messagePanel.Size = new System.Drawing.Size(300, 227);
            this.messagePanel.TabIndex = 4;
            // 
            // messageBox
            // 
            this.messageBox.BackColor = System.Drawing.SystemColors.Control;
            this.messageBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.messageBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messageBox.Location = new System.Drawing.Point(10, 20);
            this.messageBox.Margin = new System.Windows.Forms.Padding(0);
            this.messageBox.Name = "messageBox";
            this.messageBox.ReadOnly = true;
            this.messageBox.Size = new System.Drawing.Size(280, 197);
            this.messageBox.TabIndex = 3;
            this.messageBox.Text = "";
            // 
            // MessageBoxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(384, 262);
            this.Controls.Add(this.messagePanel);
            this.Controls.Add(this.imagePanel);
            this.Controls.Add(this.buttonPanel);
            this.MaximumSize = new System.Drawing.Size(800, 600);
            this.MinimumSize = new System.Drawing.Size(400, 300);
            this.Name = "MessageBoxForm";
            this.ShowIcon = false;
            this.Text = "MessageBox";
            ((System.ComponentModel.ISupportInitialize)(this.iconBox)).EndInit();
            this.imagePanel.ResumeLayout(false);
            this.messagePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
