/*
 * Runs SettingForm as the application's main window on an STA thread, with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace VS_BT001_Setting
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new SettingForm());
		}
	}
}
