/*
 * Checks the form's start-up defaults and its port list, using symlinks to /dev/null as serial
 * device names the form lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VS_BT001_Setting.Tests
{
	public class StartTests
	{
		[Fact]
		public void Start_SelectsDefaultsAndFillsPortList()
		{
			// Made before the Driver opens the form, so the start-up scan includes this name; the
			// finally block removes it even on failure.
			Driver.symlink("/dev/null", "/dev/ttyUSB-test");
			try
			{
				using (var driver = new Driver())
				{
					foreach (var list in new[] { "comboBox_now_baud", "comboBox_baud" })
					{
						Assert.Equal("115200", driver.Get<ComboBox>(list).SelectedItem);
					}
					foreach (var list in new[] { "comboBox_now_parity", "comboBox_parity" })
					{
						Assert.Equal("non", driver.Get<ComboBox>(list).SelectedItem);
					}
					foreach (var list in new[] { "comboBox_now_stop", "comboBox_stop" })
					{
						Assert.Equal("1", driver.Get<ComboBox>(list).SelectedItem);
					}
					var com = driver.Get<ComboBox>("comboBox_com");
					Assert.Contains("/dev/ttyUSB-test", com.Items.Cast<string>());
					Assert.True(com.SelectedIndex >= 0);
				}
			}
			finally
			{
				File.Delete("/dev/ttyUSB-test");
			}
		}

		[Fact]
		public void PortListRefreshesOnDropDown_AndWriteNeedsAPort()
		{
			using (var driver = new Driver())
			{
				Driver.symlink("/dev/null", "/dev/ttyUSB-test2");
				try
				{
					var com = driver.Get<ComboBox>("comboBox_com");
					// Invokes the protected OnDropDown to act as opening the list, which rescans
					// the ports.
					typeof(ComboBox).GetMethod("OnDropDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(com, new object[] { EventArgs.Empty });
					Assert.Contains("/dev/ttyUSB-test2", com.Items.Cast<string>());
					// After the refresh no port is selected, so the write that follows has none.
					Assert.Equal(-1, com.SelectedIndex);
					driver.Click("button1");
					Assert.Equal(new[] { "COMポートが選択されていません。" }, driver.Messages);
					// The missing port stops the write before it logs its start marker.
					Assert.DoesNotContain("------設定開始-----", driver.Log);
				}
				finally
				{
					File.Delete("/dev/ttyUSB-test2");
				}
			}
		}
	}
}
