/*
 * These tests drive the client RVIO calculator form through its private members, reached by name
 * with StateDir.Field and StateDir.Call. Each test picks a client type, which sets the defaults
 * and which boxes are enabled. It then fills the inputs and runs the calculate handler. The tests
 * compare the bandwidth and RVIO text boxes with values worked out by hand, including how rounding
 * and truncation fall.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Windows.Forms;
	using Xunit;

	public class ClientRvioCalcFormTests
	{
		/// <summary>
		/// The change handler is run directly after choosing the item, and it is what sets the
		/// defaults and enabled states that the tests check.
		/// </summary>
		static Form Select(string clientType)
		{
			Form form = new ClientRvioCalcForm.Form1();
			StateDir.Field<ComboBox>(form, "clientTypeBox").SelectedItem = clientType;
			StateDir.Call(form, "clientTypeBox_SelectedIndexChanged", form, EventArgs.Empty);
			return form;
		}

		static void Set(Form form, string box, decimal value)
		{
			StateDir.Field<NumericUpDown>(form, box).Value = value;
		}

		/// <summary>
		/// Returns the two result texts in order: bandwidth first, then RVIO.
		/// </summary>
		static string[] Calculate(Form form)
		{
			StateDir.Call(form, "calculateButton_Click", form, EventArgs.Empty);
			return new[] { StateDir.Field<TextBox>(form, "bandwidthBox").Text, StateDir.Field<TextBox>(form, "rvioBox").Text };
		}

		[Fact]
		public void BandwidthTypes_DivideByTheAverageIo()
		{
			using (Form ftp = Select("FTP Server"))
			{
				Assert.False(StateDir.Field<TextBox>(ftp, "bandwidthBox").ReadOnly);
				Assert.False(StateDir.Field<TextBox>(ftp, "avgIOBox").Enabled);
				Assert.False(StateDir.Field<NumericUpDown>(ftp, "bitRateBox").Enabled);
				StateDir.Field<TextBox>(ftp, "bandwidthBox").Text = "100";
				Assert.Equal(new[] { "100", "200" }, Calculate(ftp));
			}
			using (Form generic = Select("Custom Generic Client"))
			{
				Assert.True(StateDir.Field<TextBox>(generic, "avgIOBox").Enabled);
				StateDir.Field<TextBox>(generic, "bandwidthBox").Text = "100";
				StateDir.Field<TextBox>(generic, "avgIOBox").Text = "300";
				// Integer division truncates: 104857600 / 307200 = 341.33.
				Assert.Equal(new[] { "100", "341" }, Calculate(generic));
				StateDir.Field<TextBox>(generic, "avgIOBox").Text = "";
				// An empty average IO gives an RVIO of 0 instead of an error.
				Assert.Equal("0", Calculate(generic)[1]);
				// Pasted text that is no number, or too long for one, gets a message and leaves the results.
				foreach (string pasted in new[] { "3OO", new string('9', 24) })
				{
					StateDir.Field<TextBox>(generic, "avgIOBox").Text = pasted;
					using (new Dialogs(f => Dialogs.Answer(f, DialogResult.OK)))
						Assert.Equal(new[] { "100", "0" }, Calculate(generic));
				}
			}
		}

		[Fact]
		public void StreamTypes_SumRoundedVideoAndAudioRvios()
		{
			using (Form mac = Select("Mac FCP Client"))
			{
				Assert.Equal(224m, StateDir.Field<NumericUpDown>(mac, "videoIOBox").Value);
				Assert.Equal(32m, StateDir.Field<NumericUpDown>(mac, "audioIOBox").Value);
				Assert.False(StateDir.Field<NumericUpDown>(mac, "videoIOBox").Enabled);
				Set(mac, "bitRateBox", 100); Set(mac, "videoBox", 1); Set(mac, "audioBox", 2); Set(mac, "streamBox", 1);
				// 12500000 / 229376 = 54.5 -> 54 (banker's rounding); 288000 / 32768 = 8.8 -> 9.
				Assert.Equal(new[] { "12", "63" }, Calculate(mac));
			}
			using (Form aurora = Select("Aurora Edit Client"))
			{
				Set(aurora, "bitRateBox", 50); Set(aurora, "videoBox", 1); Set(aurora, "audioBox", 4); Set(aurora, "streamBox", 2);
				// video 12500000 / 524288 = 23.8 -> 24; audio 1152000 / 131072 = 8.8 -> 9.
				Assert.Equal(new[] { "13", "33" }, Calculate(aurora));
			}
			using (Form custom = Select("Custom Video Client"))
			{
				Assert.True(StateDir.Field<NumericUpDown>(custom, "videoIOBox").Enabled);
				Set(custom, "bitRateBox", 100); Set(custom, "videoBox", 1); Set(custom, "audioBox", 0); Set(custom, "streamBox", 1);
				// A video IO size of 0 yields an RVIO of 0 rather than an exception, and there is
				// no audio to add.
				Set(custom, "videoIOBox", 0);
				Assert.Equal(new[] { "12", "0" }, Calculate(custom));
			}
		}

		[Fact]
		public void TypedSingleDigits_AreCounted()
		{
			using (Form aurora = Select("Aurora Edit Client"))
			{
				// Showing the form creates the windows, so the boxes can take focus and have
				// handles for the messages sent below.
				aurora.Show();
				// As a user does: focus the box, select its text, type the number, Tab away.
				foreach (string entry in new[] { "bitRateBox 50", "videoBox 1", "audioBox 4", "streamBox 2" })
				{
					NumericUpDown box = StateDir.Field<NumericUpDown>(aurora, entry.Split(' ')[0]);
					box.Focus();
					box.Select(0, box.Text.Length);
					// Controls[1] is used as the box's text part, which receives the typed
					// characters.
					Control text = box.Controls[1];
					// The keys go to the box's window procedure as the message loop hands them on.
					foreach (char digit in entry.Split(' ')[1])
						StateDir.Call(text, "WndProc", Message.Create(text.Handle, 0x102 /* WM_CHAR */, (IntPtr)digit, IntPtr.Zero));
					Message tab = Message.Create(text.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.Tab, IntPtr.Zero);
					// The Tab goes through PreProcessMessage so the box commits the typed text
					// when it loses focus, as it does for a user.
					text.PreProcessMessage(ref tab);
				}
				// The click goes through the button itself, and the expected results match those
				// of the directly set test above.
				StateDir.Field<Button>(aurora, "calculateButton").PerformClick();
				Assert.Equal(new[] { "13", "33" }, new[] { StateDir.Field<TextBox>(aurora, "bandwidthBox").Text, StateDir.Field<TextBox>(aurora, "rvioBox").Text });
			}
		}
	}
}
