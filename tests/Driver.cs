using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VS_BT001_Setting.Tests
{
	/// <summary>
	/// A SettingForm built and shown as Program does, driven through its own controls.
	/// </summary>
	internal sealed class Driver : IDisposable
	{
		public readonly SettingForm Form = new SettingForm();

		/// <summary>The texts of the message boxes shown, in order.</summary>
		public readonly List<string> Messages = new List<string>();

		/// <summary>Shows the form and waits for its first activation; then selects the port, if one is given.</summary>
		public Driver(string port = null)
		{
			this.Form.Show();
			Until(() => this.Get<ComboBox>("comboBox_now_baud").SelectedIndex == 7);
			if (port != null)
			{
				this.Get<ComboBox>("comboBox_com").SelectedItem = port;
			}
		}

		public string Log => this.Get<TextBox>("textBox1").Text;

		public T Get<T>(string field)
		{
			return (T)typeof(SettingForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.Form);
		}

		/// <summary>Clicks a button and closes every message box it shows.</summary>
		public void Click(string button)
		{
			using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					foreach (var form in Application.OpenForms.Cast<Form>().ToArray().Where(f => f != this.Form))
					{
						this.Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
						form.Close();
					}
				};
				timer.Start();
				this.Get<Button>(button).PerformClick();
			}
		}

		public void Dispose()
		{
			this.Form.Close();
			this.Form.Dispose();
		}

		/// <summary>Pumps the UI until the condition holds, for at most 20 seconds.</summary>
		public static void Until(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		[DllImport("libc")]
		public static extern int symlink(string target, string link);
	}
}
