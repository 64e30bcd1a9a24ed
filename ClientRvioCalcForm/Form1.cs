/*
 * Works out a bandwidth figure and a recommended count of reserved IOs (RVIOs) for a chosen client
 * type. The constructor builds the controls and then runs RenderInterface, which enables inputs
 * and fills in default IO sizes for the selected client type; it runs again on every change of the
 * combo box. The Calculate handler first copies each NumericUpDown's shown text into its Value and
 * converts kilobyte IO sizes to bytes. It then divides either a typed bandwidth by the average IO
 * size, or a bandwidth it builds from bit rate, track and stream counts by separate video and
 * audio IO sizes. Both results are written back into read-only boxes, and NumericTextBox keeps
 * typing in those boxes to digits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ClientRvioCalcForm
{
	public class Form1 : Form
	{
		#region Private constants #######################################################################################

		/// <summary>
		/// Sizes are in bytes and are divided by 1024 when shown, so the boxes hold 224, 32, 512
		/// and 128 KB.
		/// </summary>
		private const Int32 AVG_MAC_VIDEO_IO_SIZE = 229376;
		private const Int32 AVG_MAC_AUDIO_IO_SIZE = 32768;
		private const Int32 STD_VIDEO_IO_SIZE = 524288;
		private const Int32 STD_AUDIO_IO_SIZE = 131072;


		//	Client types
		private const String FTP_SERVER = "FTP Server";
		/// <summary>
		/// The switches compare clientTypeBox.Text with these strings, and the combo items are
		/// built from the same constants, so the two always match.
		/// </summary>
		private const String MAC_CLIENT = "Mac FCP Client";
		private const String EDIUS_CLIENT = "Edius Client";
		private const String AURORA_CLIENT = "Aurora Edit Client";
		private const String CUSTOM_VIDEO_CLIENT = "Custom Video Client";
		private const String CUSTOM_GENERIC_CLIENT = "Custom Generic Client";

		#endregion Private Constants


		#region Public methods ##########################################################################################

		//	Initialization
		public Form1()
		{
			InitializeComponent();
			// Must follow InitializeComponent because it touches the controls. No item is selected
			// yet, so no case matches and only the default states apply.
			RenderInterface();
		}


		//	Renders the text boxes of the form based on
		//	the client type selection
		private void RenderInterface()
		{
			//	Initially disable inputs
			bitRateBox.Enabled =
				videoBox.Enabled =
				audioBox.Enabled = 
				streamBox.Enabled =
				audioIOBox.Enabled =
				videoIOBox.Enabled =
				false;

			//	Generic input and output outputs are enabled
			//	in all cases
			bandwidthBox.Enabled = true;
			// Stays enabled but read-only so it can show the computed bandwidth; some client types
			// make it editable below.
			bandwidthBox.ReadOnly = true;

			avgIOBox.Enabled = false;
			avgIOBox.ReadOnly =  true;

			rvioBox.ReadOnly = true;

			// Text that matches no case keeps the defaults above, with every rate and IO input
			// disabled.
			switch (clientTypeBox.Text)
			{
				// The bandwidth is typed by the user. The average IO box stays disabled from the
				// defaults, so its 512 KB is fixed.
				case FTP_SERVER:
					bandwidthBox.ReadOnly = false;
					bandwidthBox.Enabled = true;
					avgIOBox.ReadOnly = true;
					audioIOBox.Value = Decimal.Zero;
					videoIOBox.Value = Decimal.Zero;
					avgIOBox.Text = (STD_VIDEO_IO_SIZE / 1024).ToString(); 
					break;

				// The IO size boxes stay disabled, so Mac sizes of 224 KB video and 32 KB audio
				// are fixed values the user cannot change.
				case MAC_CLIENT:
					bitRateBox.Enabled = true;
					videoBox.Enabled = true;
					audioBox.Enabled = true;
					streamBox.Enabled = true;
					avgIOBox.ReadOnly = false;
					audioIOBox.Value = AVG_MAC_AUDIO_IO_SIZE / 1024;
					videoIOBox.Value = AVG_MAC_VIDEO_IO_SIZE / 1024;
					avgIOBox.Text = "";
					break;

				case EDIUS_CLIENT:
				case AURORA_CLIENT:
					bitRateBox.Enabled = true;
					videoBox.Enabled = true;
					audioBox.Enabled = true;
					streamBox.Enabled = true;
					avgIOBox.ReadOnly = false;
					audioIOBox.Value = STD_AUDIO_IO_SIZE / 1024;
					videoIOBox.Value = STD_VIDEO_IO_SIZE / 1024;
					avgIOBox.Text = "";
					break;

				// The only case where the video and audio IO sizes can be edited; they start at
				// 512 and 128 KB.
				case CUSTOM_VIDEO_CLIENT:
					bitRateBox.Enabled =
						videoBox.Enabled =
						audioBox.Enabled = 
						streamBox.Enabled =
						audioIOBox.Enabled =
						videoIOBox.Enabled =
						true;

					audioIOBox.ReadOnly =
						videoIOBox.ReadOnly =
						false;

					audioIOBox.Value = STD_AUDIO_IO_SIZE / 1024;
					videoIOBox.Value = STD_VIDEO_IO_SIZE / 1024;
					avgIOBox.Text = ""; 
					break;

				// Both the bandwidth and the average IO size can be edited here, with the average
				// starting at 512 KB.
				case CUSTOM_GENERIC_CLIENT:
					bandwidthBox.ReadOnly = false;
					bandwidthBox.Enabled = true;
					avgIOBox.Enabled = true;
					avgIOBox.ReadOnly = false;
					audioIOBox.Value = Decimal.Zero;
					videoIOBox.Value = Decimal.Zero;
					avgIOBox.Text = (STD_VIDEO_IO_SIZE / 1024).ToString();
					break;
			}
		}


		//	Callbacks for the setting of the different boxes in the data interface
		private void clientTypeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			RenderInterface();
		}


		//	Response to the press of the calculate button
		private void calculateButton_Click(object sender, EventArgs e)
		{
			// Starts true, so with no client type selected the generic path runs and, with both
			// inputs at 0, yields 0.
			Boolean useGenericCalc = true;
			Int64 bandwidth = 0;
			Int64 recommendedRvio = 0;

			//	Mono's NumericUpDown can leave a single typed digit out of
			//	Value, so each box first takes the number it shows
			foreach (NumericUpDown box in new NumericUpDown[] { bitRateBox, videoBox, audioBox, streamBox, videoIOBox, audioIOBox })
			{
				Decimal shown;
				// Clamping keeps the Value setter from throwing when the text lies outside Minimum
				// and Maximum.
				if (Decimal.TryParse(box.Text, out shown))
					box.Value = Math.Min(box.Maximum, Math.Max(box.Minimum, shown));
			}

			//	The IO sizes are entered in kilobytes and converted
			//	to bytes here, so that the math in unit of bytes
			//	provides more accurate results
			Int64 videoIOSize = (Int64)videoIOBox.Value * 1024;
			// The cast drops any fraction before the kilobyte value is scaled to bytes.
			Int64 audioIOSize = (Int64)audioIOBox.Value * 1024;
			Int64 avgIOSize = 0;
			try
			{
				// Empty text counts as 0. A parse failure shows the error and returns before
				// either output box is changed.
				avgIOSize = avgIOBox.Text == String.Empty ? 0 : Int64.Parse(avgIOBox.Text) * 1024;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Invalid input for average IO size. " + ex.ToString());
				return;
			}

			//	First determine if the generic calculation is being used. 
			//	Generic calculation does not require compiling audio or 
			//	video bit rates
			switch (clientTypeBox.Text)
			{
				//	Simple numbers from client taken directly from a calculated bandwidth
				case FTP_SERVER:
				case CUSTOM_GENERIC_CLIENT:
					useGenericCalc = true;

					try
					{
						// Typed in MB/s and scaled to bytes per second.
						bandwidth = bandwidthBox.Text == String.Empty ? 0 : Int64.Parse(bandwidthBox.Text) * 1024 * 1024;
					}
					catch (Exception ex)
					{
						MessageBox.Show("Invalid input for bandwidth. " + ex.ToString());
						bandwidth = 0;
						return;
					}
					break;

				case MAC_CLIENT:
				case EDIUS_CLIENT:
				case AURORA_CLIENT:
				case CUSTOM_VIDEO_CLIENT:
					useGenericCalc = false;
					break;

				default:
					break;
			}


			if (useGenericCalc)
			{
				// Integer division rounds down, e.g. 100 MB/s is 104,857,600 B/s, and 104,857,600
				// / 524,288 (512 KB) gives 200. A zero IO size gives 0 rather than dividing.
				recommendedRvio = avgIOSize == 0 ? 0 : bandwidth/avgIOSize;
			}
			else
			{
				//	First calculate the audio and video bit rates
				Int64 video_bit_rate = (Int64)bitRateBox.Value * 1000000;
				// Each audio track takes the fixed 24-bit PCM rate of 1,152,000 bits/s, whatever
				// the client. Video bit rate is entered in Mb/s and scaled by 1,000,000 on the
				// line above.
				Int64 audio_bit_rate = (Int64)TWENTYFOUR_BIT_PCM_RATE_BPS;
				Int64 nbr_Vtracks = (Int64)videoBox.Value;
				Int64 nbr_Atracks = (Int64)audioBox.Value;
				Int64 nbrStreams = (Int64)streamBox.Value;

				//	Calculate bandwidth
				Int64 uncompressed_bandwidth = (nbrStreams * nbr_Vtracks * video_bit_rate) / 8;
				// Dividing by 8 turns bits into bytes, e.g. one stream with one 100 Mb/s video
				// track gives 12,500,000 B/s, and two audio tracks give 2 × 1,152,000 / 8 =
				// 288,000 B/s.
				Int64 uncompressed_audio_bandwidth = (nbrStreams * nbr_Atracks * audio_bit_rate) / 8;
				bandwidth = uncompressed_bandwidth + uncompressed_audio_bandwidth;

				//	Calculate recommmended rvio back to unit of megabytes
				Int64 videoRvio = videoIOSize == 0 ? 0 : (Int64)Math.Round((Double)uncompressed_bandwidth / videoIOSize);
				// Each part rounds to the nearest whole IO, e.g. 12,500,000 / 524,288 ≈ 23.8 gives
				// 24 and 288,000 / 131,072 ≈ 2.2 gives 2, for a total of 26. A zero IO size makes
				// that part 0.
				Int64 audioRvio = audioIOSize == 0 ? 0 : (Int64)Math.Round((Double)uncompressed_audio_bandwidth/audioIOSize);
				recommendedRvio = videoRvio + audioRvio;
			}

			// Converts bytes per second back to whole MB/s, e.g. 12,788,000 / 1,048,576 ≈ 12.2
			// shows 12. On the generic path this rewrites the typed value in the same units.
			bandwidthBox.Text = ((Int64)Math.Round((Double)bandwidth/1048576)).ToString();
			rvioBox.Text = recommendedRvio.ToString();
		}


		#endregion Public Methods


		#region Member variables ########################################################################################

		private System.ComponentModel.IContainer components;

		private ComboBox clientTypeBox;
		private NumericUpDown videoBox;
		private Label videoLabel;
		private Label clientTypeLabel;
		private Label audioLabel;
		private NumericUpDown audioBox;
		private Label streamLabel;
		private NumericUpDown streamBox;
		private Label mbsLabel;
		private Label bandwidthLabel;
		private Label rvioLabel;
		private Label label1;
		private NumericUpDown bitRateBox;
		private Label bitRateLabel;
		/// <summary>
		/// Acts as input for the FTP and generic client types and as output for the others.
		/// </summary>
		private NumericTextBox bandwidthBox;
		private NumericTextBox rvioBox;
		private Button calculateButton;
		private Label label2;
		private GroupBox groupBox1;
		private Label videoIOLabel;
		private NumericUpDown videoIOBox;
		private Label label3;
		private NumericUpDown audioIOBox;
		private Label label6;
		private Label avgIOLabel;
		private Label label5;
		private Label label4;
		private NumericTextBox avgIOBox;

		#endregion Member Variables
		#region Disposal ################################################################################################

		//	Dispose of objects (private to this class)
		//
		//	@param	disposing	indicates whether managed resources should be released
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion Disposal
		#region Form initialization code ################################################################################

		//	Code that creates the interface elements and their locations within the form. This is built in with
		//	the Windows form builder
		private void InitializeComponent()
		{
			this.clientTypeBox = new System.Windows.Forms.ComboBox();
			this.videoBox = new System.Windows.Forms.NumericUpDown();
			this.videoLabel = new System.Windows.Forms.Label();
			this.clientTypeLabel = new System.Windows.Forms.Label();
			this.audioLabel = new System.Windows.Forms.Label();
			this.audioBox = new System.Windows.Forms.NumericUpDown();
			this.streamLabel = new System.Windows.Forms.Label();
			this.streamBox = new System.Windows.Forms.NumericUpDown();
			this.mbsLabel = new System.Windows.Forms.Label();
			this.bandwidthLabel = new System.Windows.Forms.Label();
			this.rvioLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.bitRateBox = new System.Windows.Forms.NumericUpDown();
			this.bitRateLabel = new System.Windows.Forms.Label();
			this.calculateButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.avgIOLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.videoIOLabel = new System.Windows.Forms.Label();
			this.videoIOBox = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.audioIOBox = new System.Windows.Forms.NumericUpDown();
			this.avgIOBox = new ClientRvioCalcForm.NumericTextBox();
			this.rvioBox = new ClientRvioCalcForm.NumericTextBox();
			this.bandwidthBox = new ClientRvioCalcForm.NumericTextBox();
			((System.ComponentModel.ISupportInitialize)(this.videoBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.audioBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.streamBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bitRateBox)).BeginInit();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.videoIOBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.audioIOBox)).BeginInit();
			this.SuspendLayout();
			// 
			// clientTypeBox
			// 
			this.clientTypeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.clientTypeBox.FormattingEnabled = true;
			this.clientTypeBox.Items.AddRange(new object[] {
            FTP_SERVER,
            MAC_CLIENT,
			EDIUS_CLIENT,
			AURORA_CLIENT,
			CUSTOM_VIDEO_CLIENT,
			CUSTOM_GENERIC_CLIENT});
			this.clientTypeBox.Location = new System.Drawing.Point(136, 19);
			this.clientTypeBox.Name = "clientTypeBox";
			this.clientTypeBox.Size = new System.Drawing.Size(148, 21);
			this.clientTypeBox.TabIndex = 0;
			this.clientTypeBox.SelectedIndexChanged += new System.EventHandler(this.clientTypeBox_SelectedIndexChanged);
			// 
			// videoBox
			// 
			this.videoBox.Location = new System.Drawing.Point(136, 97);
			this.videoBox.Name = "videoBox";
			this.videoBox.Size = new System.Drawing.Size(67, 20);
			this.videoBox.TabIndex = 2;
			// 
			// videoLabel
			// 
			this.videoLabel.AutoSize = true;
			this.videoLabel.Location = new System.Drawing.Point(16, 99);
			this.videoLabel.Name = "videoLabel";
			this.videoLabel.Size = new System.Drawing.Size(118, 13);
			this.videoLabel.TabIndex = 2;
			this.videoLabel.Text = "Video tracks per stream";
			// 
			// clientTypeLabel
			// 
			this.clientTypeLabel.AutoSize = true;
			this.clientTypeLabel.Location = new System.Drawing.Point(74, 22);
			this.clientTypeLabel.Name = "clientTypeLabel";
			this.clientTypeLabel.Size = new System.Drawing.Size(56, 13);
			this.clientTypeLabel.TabIndex = 3;
			this.clientTypeLabel.Text = "Client type";
			// 
			// audioLabel
			// 
			this.audioLabel.AutoSize = true;
			this.audioLabel.Location = new System.Drawing.Point(16, 138);
			this.audioLabel.Name = "audioLabel";
			this.audioLabel.Size = new System.Drawing.Size(118, 13);
			this.audioLabel.TabIndex = 4;
			this.audioLabel.Text = "Audio tracks per stream";
			// 
			// audioBox
			// 
			this.audioBox.Location = new System.Drawing.Point(136, 136);
			this.audioBox.Name = "audioBox";
			this.audioBox.Size = new System.Drawing.Size(67, 20);
			this.audioBox.TabIndex = 3;
			// 
			// streamLabel
			// 
			this.streamLabel.AutoSize = true;
			this.streamLabel.Location = new System.Drawing.Point(10, 175);
			this.streamLabel.Name = "streamLabel";
			this.streamLabel.Size = new System.Drawing.Size(120, 13);
			this.streamLabel.TabIndex = 6;
			this.streamLabel.Text = "Total number of streams";
			// 
			// streamBox
			// 
			this.streamBox.Location = new System.Drawing.Point(137, 173);
			this.streamBox.Name = "streamBox";
			this.streamBox.Size = new System.Drawing.Size(66, 20);
			this.streamBox.TabIndex = 4;
			// 
			// mbsLabel
			// 
			this.mbsLabel.AutoSize = true;
			this.mbsLabel.Location = new System.Drawing.Point(209, 234);
			this.mbsLabel.Name = "mbsLabel";
			this.mbsLabel.Size = new System.Drawing.Size(33, 13);
			this.mbsLabel.TabIndex = 10;
			this.mbsLabel.Text = "MB/s";
			// 
			// bandwidthLabel
			// 
			this.bandwidthLabel.AutoSize = true;
			this.bandwidthLabel.Location = new System.Drawing.Point(46, 234);
			this.bandwidthLabel.Name = "bandwidthLabel";
			this.bandwidthLabel.Size = new System.Drawing.Size(83, 13);
			this.bandwidthLabel.TabIndex = 11;
			this.bandwidthLabel.Text = "Total bandwidth";
			// 
			// rvioLabel
			// 
			this.rvioLabel.AutoSize = true;
			this.rvioLabel.Location = new System.Drawing.Point(210, 278);
			this.rvioLabel.Name = "rvioLabel";
			this.rvioLabel.Size = new System.Drawing.Size(38, 13);
			this.rvioLabel.TabIndex = 12;
			this.rvioLabel.Text = "RVIOs";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(22, 278);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(108, 13);
			this.label1.TabIndex = 13;
			this.label1.Text = "Recommended RVIO";
			// 
			// bitRateBox
			// 
			this.bitRateBox.Location = new System.Drawing.Point(137, 59);
			this.bitRateBox.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
			this.bitRateBox.Name = "bitRateBox";
			this.bitRateBox.Size = new System.Drawing.Size(66, 20);
			this.bitRateBox.TabIndex = 1;
			// 
			// bitRateLabel
			// 
			this.bitRateLabel.AutoSize = true;
			this.bitRateLabel.Location = new System.Drawing.Point(61, 61);
			this.bitRateLabel.Name = "bitRateLabel";
			this.bitRateLabel.Size = new System.Drawing.Size(69, 13);
			this.bitRateLabel.TabIndex = 17;
			this.bitRateLabel.Text = "Video bit rate";
			// 
			// calculateButton
			// 
			this.calculateButton.Location = new System.Drawing.Point(164, 326);
			this.calculateButton.Name = "calculateButton";
			this.calculateButton.Size = new System.Drawing.Size(182, 23);
			this.calculateButton.TabIndex = 20;
			this.calculateButton.Text = "Calculate";
			this.calculateButton.UseVisualStyleBackColor = true;
			this.calculateButton.Click += new System.EventHandler(this.calculateButton_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(209, 61);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 13);
			this.label2.TabIndex = 21;
			this.label2.Text = "Mb/s";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.avgIOBox);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.avgIOLabel);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.videoIOLabel);
			this.groupBox1.Controls.Add(this.videoIOBox);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.audioIOBox);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.calculateButton);
			this.groupBox1.Controls.Add(this.rvioBox);
			this.groupBox1.Controls.Add(this.bandwidthBox);
			this.groupBox1.Controls.Add(this.bitRateLabel);
			this.groupBox1.Controls.Add(this.bitRateBox);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.rvioLabel);
			this.groupBox1.Controls.Add(this.bandwidthLabel);
			this.groupBox1.Controls.Add(this.mbsLabel);
			this.groupBox1.Controls.Add(this.streamBox);
			this.groupBox1.Controls.Add(this.streamLabel);
			this.groupBox1.Controls.Add(this.audioBox);
			this.groupBox1.Controls.Add(this.audioLabel);
			this.groupBox1.Controls.Add(this.clientTypeLabel);
			this.groupBox1.Controls.Add(this.videoLabel);
			this.groupBox1.Controls.Add(this.videoBox);
			this.groupBox1.Controls.Add(this.clientTypeBox);
			this.groupBox1.Location = new System.Drawing.Point(14, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(492, 368);
			this.groupBox1.TabIndex = 22;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "QOS Reserved IO Calculator";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(452, 234);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(21, 13);
			this.label6.TabIndex = 30;
			this.label6.Text = "KB";
			// 
			// avgIOLabel
			// 
			this.avgIOLabel.AutoSize = true;
			this.avgIOLabel.Location = new System.Drawing.Point(282, 234);
			this.avgIOLabel.Name = "avgIOLabel";
			this.avgIOLabel.Size = new System.Drawing.Size(82, 13);
			this.avgIOLabel.TabIndex = 29;
			this.avgIOLabel.Text = "Average IO size";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(452, 102);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(21, 13);
			this.label5.TabIndex = 27;
			this.label5.Text = "KB";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(452, 138);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(21, 13);
			this.label4.TabIndex = 26;
			this.label4.Text = "KB";
			// 
			// videoIOLabel
			// 
			this.videoIOLabel.AutoSize = true;
			this.videoIOLabel.Location = new System.Drawing.Point(295, 102);
			this.videoIOLabel.Name = "videoIOLabel";
			this.videoIOLabel.Size = new System.Drawing.Size(69, 13);
			this.videoIOLabel.TabIndex = 25;
			this.videoIOLabel.Text = "Video IO size";
			// 
			// videoIOBox
			// 
			this.videoIOBox.Location = new System.Drawing.Point(370, 97);
			this.videoIOBox.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.videoIOBox.Name = "videoIOBox";
			this.videoIOBox.Size = new System.Drawing.Size(76, 20);
			this.videoIOBox.TabIndex = 24;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(293, 138);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(69, 13);
			this.label3.TabIndex = 23;
			this.label3.Text = "Audio IO size";
			// 
			// audioIOBox
			// 
			this.audioIOBox.Location = new System.Drawing.Point(370, 136);
			this.audioIOBox.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.audioIOBox.Name = "audioIOBox";
			this.audioIOBox.Size = new System.Drawing.Size(76, 20);
			this.audioIOBox.TabIndex = 22;
			// 
			// avgIOBox
			// 
			this.avgIOBox.AllowSpace = false;
			this.avgIOBox.Location = new System.Drawing.Point(370, 231);
			this.avgIOBox.Name = "avgIOBox";
			this.avgIOBox.Size = new System.Drawing.Size(76, 20);
			this.avgIOBox.TabIndex = 31;
			// 
			// rvioBox
			// 
			this.rvioBox.AllowSpace = false;
			this.rvioBox.Location = new System.Drawing.Point(136, 275);
			this.rvioBox.Name = "rvioBox";
			this.rvioBox.Size = new System.Drawing.Size(67, 20);
			this.rvioBox.TabIndex = 6;
			// 
			// bandwidthBox
			// 
			this.bandwidthBox.AllowSpace = false;
			this.bandwidthBox.Location = new System.Drawing.Point(136, 231);
			this.bandwidthBox.Name = "bandwidthBox";
			this.bandwidthBox.Size = new System.Drawing.Size(67, 20);
			this.bandwidthBox.TabIndex = 5;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(518, 407);
			this.Controls.Add(this.groupBox1);
			this.MaximumSize = new System.Drawing.Size(526, 441);
			this.MinimumSize = new System.Drawing.Size(526, 441);
			this.Name = "Form1";
			this.Text = "QOS Calculator";
			((System.ComponentModel.ISupportInitialize)(this.videoBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.audioBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.streamBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bitRateBox)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.videoIOBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.audioIOBox)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion Interface Code


		#region Private Map

		private static readonly decimal SIXTEEN_BIT_PCM_RATE_BPS = 768000M;
		/// <summary>
		/// The only rate here that calculateButton_Click reads, as the per-track audio rate.
		/// </summary>
		private static readonly decimal TWENTYFOUR_BIT_PCM_RATE_BPS = 1152000M;
		private static readonly decimal DV_25_RATE_BPS = 3500000M;
		private static readonly decimal DV_50_RATE_BPS = 7125000M;
		private static readonly decimal DV_100_RATE_BPS = 14375000M;
		private static readonly decimal TIMECODE_RATE_BPS = 488M;
		private static readonly decimal ANC_DATA_RATE_BPS = 393214M;

		#endregion Private Map
	}


	//	Class restricts values of read-in text in number text boxes to numbers
	public class NumericTextBox : TextBox
	{
		/// <summary>
		/// Every box built in InitializeComponent sets this to false through AllowSpace.
		/// </summary>
		private Boolean allowSpace = false;

		// Restricts the entry of characters to decimal digits, editing keystrokes (backspace),
		// control/alt shortcuts and, when allowed, the space character.
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);

			Boolean keyInputIsDecimalDigit = (Char.IsDigit(e.KeyChar));


			// A key is dropped when it is not a digit, not backspace (8) and no Ctrl or Alt is
			// held; a space gets through only when allowSpace is true. The base call first raises
			// KeyPress for any subscribers.
			if (!keyInputIsDecimalDigit &&
				e.KeyChar != 8 && (ModifierKeys & (Keys.Control | Keys.Alt)) == 0)
			{
				if (!allowSpace || e.KeyChar != ' ')
				{
					e.Handled = true;
				}
			}
		}


		public Int32 IntValue
		{
			get
			{
				// Int32.Parse throws on empty text or values past Int32's range.
				return Int32.Parse(this.Text);
			}
		}

		public Decimal DecimalValue
		{
			get
			{
				return Decimal.Parse(this.Text);
			}
		}


		public Boolean AllowSpace
		{
			get
			{
				return allowSpace;
			}
			set
			{
				allowSpace = value;
			}
		}
	}
}
