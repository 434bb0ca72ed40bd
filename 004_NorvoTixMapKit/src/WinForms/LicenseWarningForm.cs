/*
 * Small fixed tool window that shows a warning text above one full-width button that closes it. An
 * optional strip at the bottom holds a link label that launches a fixed web address. Callers set
 * Information and ButtonText before showing the form, and HideRegisterInformation collapses or
 * restores the strip.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace NorvoTix.MapKit.WinForms
{
    internal class LicenseWarningForm : Form
    {
        private bool hideRegisterInformation;
        private IContainer components;
        private Label warningLabel;
        private Button dialogButton;
        private Panel registerInformationPanel;
        private Panel panel2;
        private Panel panel4;
        private Panel buttonPanel;
        private LinkLabel linkLabel1;

        public LicenseWarningForm()
        {
            InitializeComponent();
            // The button is wired here rather than in InitializeComponent; its only effect is to
            // close the form.
            dialogButton.Click += new EventHandler(DialogButton_Click);
        }

        public string Information
        {
            get { return warningLabel.Text; }
            set { warningLabel.Text = value; }
        }

        public string ButtonText
        {
            get { return dialogButton.Text; }
            set { dialogButton.Text = value; }
        }

        /// <summary>
        /// Hiding sets the strip to zero height and shrinks the form by 21 pixels. Showing regrows
        /// the strip only when it is currently collapsed, and restores it at 21 pixels rather than
        /// its initial 25.
        /// </summary>
        public bool HideRegisterInformation
        {
            get { return hideRegisterInformation; }
            set
            {
                hideRegisterInformation = value;
                if (hideRegisterInformation)
                {
                    registerInformationPanel.Height = 0;
                    this.Height -= 21;
                    return;
                }
                if (registerInformationPanel.Height == 0)
                {
                    registerInformationPanel.Height = 21;
                    this.Height += registerInformationPanel.Height;
                }
            }
        }

        private void LinkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The address string goes straight to Process.Start, so what opens depends on the
            // system's default handler for it.
            Process.Start("http://www.mapvendor.example");
        }

        private void DialogButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking layout: registerInformationPanel docks to the bottom and panel2 fills the
        /// remaining space. Inside panel2, the button panel docks to the bottom and the label panel
        /// fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.warningLabel = new Label();
            this.dialogButton = new Button();
            this.registerInformationPanel = new Panel();
            this.linkLabel1 = new LinkLabel();
            this.panel2 = new Panel();
            this.panel4 = new Panel();
            this.buttonPanel = new Panel();
            this.registerInformationPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // warningLabel
            // 
            this.warningLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.warningLabel.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.warningLabel.Location = new Point(12, 12);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new Size(455, 64);
            this.warningLabel.TabIndex = 1;
            this.warningLabel.Text = "label1";
            this.warningLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // dialogButton
            // 
            this.dialogButton.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dialogButton.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.dialogButton.Location = new Point(12, 3);
            this.dialogButton.Name = "dialogButton";
            this.dialogButton.Size = new Size(455, 30);
            this.dialogButton.TabIndex = 2;
            this.dialogButton.Text = "button1";
            this.dialogButton.UseVisualStyleBackColor = true;
            // 
            // registerInformationPanel
            // 
            this.registerInformationPanel.Controls.Add(this.linkLabel1);
            this.registerInformationPanel.Dock = DockStyle.Bottom;
            this.registerInformationPanel.Location = new Point(0, 120);
            this.registerInformationPanel.Name = "registerInformationPanel";
            this.registerInformationPanel.Size = new Size(479, 25);
            this.registerInformationPanel.TabIndex = 3;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Dock = DockStyle.Fill;
            this.linkLabel1.Font = new Font("Microsoft Sans Serif", 7.2f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.linkLabel1.LinkArea = new LinkArea(0, 100);
            this.linkLabel1.Location = new Point(0, 0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(479, 25);
            this.linkLabel1.TabIndex = 1;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Or get another 60 days free trial";
            this.linkLabel1.TextAlign = ContentAlignment.TopCenter;
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkLabel1_LinkClicked);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.buttonPanel);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(479, 120);
            this.panel2.TabIndex = 4;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.warningLabel);
            this.panel4.Dock = DockStyle.Fill;
            this.panel4.Location = new Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(479, 79);
            this.panel4.TabIndex = 3;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.dialogButton);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Font = new Font("Microsoft Sans Serif", 7.8f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.buttonPanel.Location = new Point(0, 79);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new Size(479, 41);
            this.buttonPanel.TabIndex = 2;
            // 
            // LicenseWarningForm
            // 
            this.AutoScaleDimensions = new SizeF(8f, 16f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(479, 145);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.registerInformationPanel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "LicenseWarningForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Warning";
            this.registerInformationPanel.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
