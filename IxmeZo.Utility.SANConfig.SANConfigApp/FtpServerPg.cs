/*
 * Shows and applies an FTP server's port, maximum stream count and clip overwrite setting for the
 * device the wizard is on. OnSetActive loads the port and stream count from the device's element
 * in the system XML, and the overwrite flag straight from the server. Each control keeps its
 * default where nothing is found. Apply sends all three settings to the server in turn. Only if
 * every call succeeded does it store the port and stream count in the XML and save; the overwrite
 * flag lives only on the server. Apply relies on the fields that OnSetActive sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
    /// <summary>
    /// An FTP server's port, stream count and overwrite setting (FTPServerConfiguration).
    /// </summary>
    public class FtpServerPg : WizardPage
    {
        private NumericUpDown portBox;
        private NumericUpDown streamBox;
        private CheckBox overwriteBox;
        private SANDescriptor sanDesc;
        private SANServer server;
        private XmlElement element;

        public FtpServerPg()
        {
            Label portLabel = new Label();
            Label streamLabel = new Label();
            Button applyBtn = new Button();
            this.portBox = new NumericUpDown();
            this.streamBox = new NumericUpDown();
            this.overwriteBox = new CheckBox();
            portLabel.Text = "FTP port:";
            portLabel.Location = new Point(24, 27);
            portLabel.Size = new Size(150, 20);
            // The range keeps the value a valid TCP port. 21 is shown when the XML has no port.
            this.portBox.Maximum = 65535;
            this.portBox.Minimum = 1;
            this.portBox.Value = 21;
            this.portBox.Location = new Point(180, 24);
            this.portBox.Name = "portBox";
            streamLabel.Text = "Maximum streams:";
            streamLabel.Location = new Point(24, 63);
            streamLabel.Size = new Size(150, 20);
            this.streamBox.Maximum = 100;
            this.streamBox.Minimum = 1;
            this.streamBox.Value = 4;
            this.streamBox.Location = new Point(180, 60);
            this.streamBox.Name = "streamBox";
            this.overwriteBox.Text = "Overwrite existing clips";
            this.overwriteBox.Location = new Point(180, 92);
            this.overwriteBox.Size = new Size(240, 24);
            this.overwriteBox.Name = "overwriteBox";
            applyBtn.Text = "Apply";
            applyBtn.Location = new Point(180, 128);
            applyBtn.Click += new EventHandler(this.applyBtn_Click);
            this.Controls.AddRange(new Control[] { portLabel, this.portBox, streamLabel, this.streamBox, this.overwriteBox, applyBtn });
            this.Name = "FtpServerPg";
            this.Size = new Size(556, 376);
        }

        protected internal override bool OnSetActive()
        {
            sanDesc = Wizard.GetSANConfig();
            server = (SANServer)Wizard.GetDeviceConfig();
            element = server.ConfigurationElement(sanDesc.SANConfigXmlDoc, "FtpServerConfiguration");
            // A stored value must be a whole number within the control's Minimum and Maximum;
            // otherwise Int32.Parse or the Value setter throws out of OnSetActive.
            if (element.HasAttribute("Port"))
                portBox.Value = Int32.Parse(element.GetAttribute("Port"));
            if (element.HasAttribute("StreamCount"))
                streamBox.Value = Int32.Parse(element.GetAttribute("StreamCount"));
            // Stays 0 if the server call throws, so the box is then shown unchecked.
            int overwrite = 0;
            try
            {
                server.FtpConfiguration.GetFtpOverwrite(out overwrite);
            }
            catch (Exception ex)
            {
                log.Write("FtpServerPg " + ex.Message);
            }
            overwriteBox.Checked = overwrite != 0;
            return true;
        }

        private void applyBtn_Click(object sender, EventArgs e)
        {
            bool applied = false;
            try
            {
                // The calls are chained with &&, so if the port is refused, the stream count and
                // overwrite flag are not sent. The casts from decimal lose nothing, as the boxes
                // hold whole numbers.
                applied = server.FtpConfiguration.SetupFtpPort((int)portBox.Value)
                    && server.FtpConfiguration.SetMaxStreamCount((int)streamBox.Value)
                    && server.FtpConfiguration.SetFtpOverwrite(overwriteBox.Checked ? 1 : 0);
            }
            catch (Exception ex)
            {
                log.Write("FtpServerPg " + ex.Message);
            }
            if (!applied)
            {
                MessageBox.Show("The FTP settings could not be applied on " + server.Hostname + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The overwrite flag is not written here, since OnSetActive reads it back from the
            // server.
            element.SetAttribute("Port", portBox.Value.ToString());
            element.SetAttribute("StreamCount", streamBox.Value.ToString());
            sanDesc.SaveSanConfig(false);
        }
    }
}
