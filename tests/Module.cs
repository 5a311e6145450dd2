using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace VS_BT001_Setting.Tests
{
	/// <summary>
	/// A fresh module stand-in (stubs/module.py) on its own /dev link, with the state lines it prints.
	/// </summary>
	internal sealed class Module : IDisposable
	{
		private static readonly string Script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/module.py");

		public readonly string Link;

		private readonly List<string> lines = new List<string>();

		private readonly Process process;

		public Module(string link)
		{
			this.Link = link;
			this.process = new Process { StartInfo = new ProcessStartInfo("python3", Script + " " + link) { UseShellExecute = false, RedirectStandardOutput = true } };
			this.process.OutputDataReceived += (sender, e) =>
			{
				lock (this.lines)
				{
					this.lines.Add(e.Data);
				}
			};
			this.process.Start();
			this.process.BeginOutputReadLine();
			this.States(0);
		}

		/// <summary>The state lines printed after "ready", once there are at least <paramref name="count"/>.</summary>
		public string[] States(int count)
		{
			Driver.Until(() =>
			{
				lock (this.lines)
				{
					return this.lines.Count > count;
				}
			});
			lock (this.lines)
			{
				return this.lines.Skip(1).ToArray();
			}
		}

		public void Dispose()
		{
			this.process.Kill();
			this.process.WaitForExit();
			File.Delete(this.Link);
		}
	}
}
