/*
 * Drives the form's module jobs end to end. Each test starts a scripted module process on its own
 * /dev link and opens a Driver on that port. It picks list items with Choose, clicks buttons, and
 * then checks the message boxes Driver collected, the log text, the lists read back with Chosen,
 * and the state lines the module printed. A read fails when the current-setting lists differ from
 * the module's line, so tests keep those lists on the module's line before later jobs.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace VS_BT001_Setting.Tests
{
	/// <summary>
	/// The jobs that talk to the module, each through the form's own buttons against a fresh stand-in.
	/// </summary>
	public class ModuleTests
	{
		/// <summary>
		/// Lists for the module's present line in baud, parity, stop order; Choose and Chosen pair
		/// them by index with item arrays.
		/// </summary>
		private static readonly string[] Now = { "comboBox_now_baud", "comboBox_now_parity", "comboBox_now_stop" };

		private static readonly string[] New = { "comboBox_baud", "comboBox_parity", "comboBox_stop" };

		/// <summary>
		/// Sets each list to the item at the same index, so items must be at least as long as
		/// lists.
		/// </summary>
		private static void Choose(Driver driver, string[] lists, params string[] items)
		{
			for (int i = 0; i < lists.Length; i++)
			{
				driver.Get<ComboBox>(lists[i]).SelectedItem = items[i];
			}
		}

		private static string[] Chosen(Driver driver, string[] lists)
		{
			return lists.Select(list => (string)driver.Get<ComboBox>(list).SelectedItem).ToArray();
		}

		[Fact]
		public void GetCurrentSettings_FindsTheModulesLine()
		{
			using (var module = new Module("/dev/ttyUSB-get"))
			using (var driver = new Driver(module.Link))
			{
				// Writing 9600, even, 2 first moves the module off its starting line, so the scan
				// by button_B must find a line other than the default.
				Choose(driver, New, "9600", "even", "2");
				driver.Click("button1");
				driver.Click("button_B");
				Assert.Equal(new[] { "9600", "even", "2" }, Chosen(driver, Now));
				Assert.EndsWith("設定取得完了", driver.Log);
			}
		}

		[Fact]
		public void Read_FillsNameAndPinAtTheModulesLine_AndKeepsThemAtAnother()
		{
			using (var module = new Module("/dev/ttyUSB-read"))
			using (var driver = new Driver(module.Link))
			{
				var name = driver.Get<TextBox>("textBox_NAME");
				var pin = driver.Get<TextBox>("textBox_PIN");
				name.Text = "old";
				pin.Text = "9999";
				// 9600 does not match the module's 115200 line, so this read is expected to fail
				// and leave both fields untouched.
				Choose(driver, Now, "9600", "non", "1");
				driver.Click("button2");
				Assert.Equal(new[] { "エラー 現在の通信設定を取得しなおしてください。" }, driver.Messages);
				Assert.Equal("old", name.Text);
				Assert.Equal("9999", pin.Text);

				driver.Messages.Clear();
				// With the matching line the read succeeds, and the form copies the current line
				// into the new-setting lists.
				Choose(driver, Now, "115200", "non", "1");
				Choose(driver, New, "2400", "odd", "2");
				driver.Click("button2");
				Assert.Equal(new[] { "読み込みが完了しました。" }, driver.Messages);
				Assert.Equal("VS-BT001", name.Text);
				Assert.Equal("0000", pin.Text);
				Assert.Equal(new[] { "115200", "non", "1" }, Chosen(driver, New));

				// Unplugged: the port no longer opens, and Read stops after one message, not retrying
				// (a retry deselects the port here, so that it ends).
				driver.Messages.Clear();
				System.IO.File.Delete(module.Link);
				// The handler runs on every log change but acts only once a message box has been
				// collected, so the first attempt runs normally.
				driver.Get<TextBox>("textBox1").TextChanged += (sender, e) =>
				{
					if (driver.Messages.Count > 0)
					{
						driver.Get<ComboBox>("comboBox_com").SelectedIndex = -1;
					}
				};
				driver.Click("button2");
				Assert.Equal(new[] { "COMポートが開けませんでした。現在の通信設定を取得しなおしてください。" }, driver.Messages);
			}
		}

		[Fact]
		public void Write_SetsTheModule_NewLineAfterReset_EmptyFieldsKept_LinkReportFilter()
		{
			using (var module = new Module("/dev/ttyUSB-write"))
			using (var driver = new Driver(module.Link))
			{
				driver.Get<TextBox>("textBox_NAME").Text = "ABC";
				driver.Get<TextBox>("textBox_PIN").Text = "1234";
				Choose(driver, New, "9600", "odd", "2");
				driver.Click("button1");
				Assert.Equal(new[] { "書き込みが完了しました。" }, driver.Messages);
				// States(7) waits for seven state lines: index 5 shows name and PIN applied at the
				// old line, and index 6 shows the line changed after the reset.
				var states = module.States(7);
				Assert.Equal("name=ABC pin=1234 line=115200,none,1 filter=2", states[5]);
				Assert.Equal("name=ABC pin=1234 line=9600,odd,2 filter=2", states[6]);

				// The module now runs at 9600, odd, 2, so the current lists must follow it before
				// a second write.
				Choose(driver, Now, "9600", "odd", "2");
				driver.Get<TextBox>("textBox_NAME").Text = "";
				driver.Get<TextBox>("textBox_PIN").Text = "";
				driver.Get<CheckBox>("checkBox_LinkReport").Checked = false;
				driver.Click("button1");
				// The empty name and PIN are skipped, so the module keeps ABC and 1234, while the
				// unchecked box changes filter to 1; the log notes each skipped field, hence two
				// matches.
				Assert.Equal("name=ABC pin=1234 line=9600,odd,2 filter=1", module.States(12).Last());
				Assert.Equal(2, Regex.Matches(driver.Log, "未入力ですので変更しません").Count);
			}
		}

		[Fact]
		public void FactoryReset_ReturnsTheModuleToDefaults()
		{
			using (var module = new Module("/dev/ttyUSB-reset"))
			using (var driver = new Driver(module.Link))
			{
				driver.Get<TextBox>("textBox_PIN").Text = "1234";
				Choose(driver, New, "19200", "even", "2");
				driver.Click("button1");
				// Matching the lists to the written line lets the reset reach the module; the last
				// state line shows every value back at its default.
				Choose(driver, Now, "19200", "even", "2");
				driver.Click("button3");
				Assert.Equal("name=VS_BT001 pin=0000 line=115200,none,1 filter=2", module.States(14).Last());
			}
		}
	}
}
