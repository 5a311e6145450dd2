/*
 * Configures a serial Bluetooth module from a Windows Forms window by writing fixed-layout command
 * frames to a SerialPort and checking the replies. The "now" combo boxes hold the line settings
 * the port uses to talk to the module, and getConfig can fill them by probing combinations until
 * the module answers. button2_Click reads the stored name and PIN into the text boxes.
 * button1_Click writes the name, PIN, parity and stop bits, baud and event filter, then sends a
 * reset. The handlers open serialPort1, write, sleep, read the reply through RcvCheck or RcvStr,
 * and close the port again, all while blocking the UI thread.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace VS_BT001_Setting
{
	public class SettingForm : Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button button1;

		private System.Windows.Forms.Button button2;

		private System.Windows.Forms.TextBox textBox1;

		private System.IO.Ports.SerialPort serialPort1;

		/// <summary>
		/// Request frame sent unchanged; getConfig also uses it as the probe whose reply marks a
		/// working line setting.
		/// </summary>
		private byte[] send_GetFixedPIN = new byte[]{ 2, 82, 22, 0, 0, 104, 3 };

		/// <summary>
		/// Header for the PIN frame: button1_Click copies these seven bytes into a larger buffer,
		/// then overwrites bytes 3, 5 and 6.
		/// </summary>
		private byte[] send_SetFixedPIN = new byte[]{ 2, 82, 23, 5, 0, 110, 4 };

		private byte[] send_ReadLocalDeviceName = new byte[]{ 2, 82, 3, 0, 0, 85, 3 };

		private byte[] send_SetLocalName_VSBT001 = new byte[]{ 2, 82, 4, 10, 0, 96, 9, 86, 83, 45, 66, 84, 48, 48, 49, 0, 3 };

		/// <summary>
		/// Header for the name frame: button1_Click copies these seven bytes into a larger buffer,
		/// then overwrites bytes 3, 5 and 6.
		/// </summary>
		private byte[] send_SetLocalName = new byte[]{ 2, 82, 4, 10, 0, 96, 9 };

		/// <summary>
		/// Byte 6 is overwritten in place with comboBox_baud's index before each send, so the array
		/// keeps the last value written.
		/// </summary>
		private byte[] send_ChangeUART = new byte[]{ 2, 82, 35, 1, 0, 118, 0, 3 };

		private byte[] send_ChangeUART9600 = new byte[]{ 2, 82, 35, 1, 0, 118, 3, 3 };

		private byte[] send_ChangeUART115200 = new byte[]{ 2, 82, 35, 1, 0, 118, 7, 3 };

		/// <summary>
		/// Bytes 6 and 7 are overwritten in place with the parity and stop-bit indexes before each
		/// send.
		/// </summary>
		private byte[] send_ChangeParityStop = new byte[]{ 2, 82, 72, 2, 0, 156, 0, 0, 3 };

		private byte[] send_Reset = new byte[]{ 2, 82, 38, 0, 0, 120, 3 };

		private byte[] send_ = new byte[]{ 2, 82, 38, 0, 0, 120, 3 };

		private byte[] send_SetLocalName_EsaBT = new byte[]{ 2, 82, 4, 9, 0, 95, 10, 69, 97, 115, 121, 32, 66, 84, 0, 3 };

		/// <summary>
		/// Sent at the end of a read, write or probe when checkBox_LinkReport is checked.
		/// </summary>
		private byte[] Set_Event_Filter_No_events_UART_break = new byte[]{ 2, 82, 78, 1, 0, 161, 2, 3 };

		/// <summary>
		/// Sent before the other commands in each exchange, and again at the end when
		/// checkBox_LinkReport is unchecked.
		/// </summary>
		private byte[] Set_Event_Filter_Report_all_events_but_ACL_link = new byte[]{ 2, 82, 78, 1, 0, 161, 1, 3 };

		private System.Windows.Forms.Button button3;

		private System.Windows.Forms.ComboBox comboBox_now_baud;

		private System.Windows.Forms.ComboBox comboBox_com;

		private System.Windows.Forms.Label label2;

		private System.Windows.Forms.ComboBox comboBox_baud;

		private System.Windows.Forms.Label label3;

		private System.Windows.Forms.Label label4;

		private System.Windows.Forms.ComboBox comboBox_parity;

		private System.Windows.Forms.Label label5;

		private System.Windows.Forms.ComboBox comboBox_stop;

		private System.Windows.Forms.TextBox textBox_NAME;

		private System.Windows.Forms.TextBox textBox_PIN;

		private System.Windows.Forms.Label label6;

		private System.Windows.Forms.Label label7;

		private System.Windows.Forms.Button button_B;

		private System.Windows.Forms.Label label8;

		private System.Windows.Forms.Label label9;

		private System.Windows.Forms.Label label1;

		private System.Windows.Forms.ComboBox comboBox_now_stop;

		private System.Windows.Forms.ComboBox comboBox_now_parity;

		private System.Windows.Forms.GroupBox groupBox1;

		private System.Windows.Forms.GroupBox groupBox2;

		private System.Windows.Forms.CheckBox checkBox_LinkReport;

		/// <summary>
		/// The combo boxes are filled in a fixed order. For target baud, parity and stop bits, the
		/// selected index, not the text, is the value sent. getConfig maps its loop counters
		/// straight onto the "now" indexes, so this order must match both.
		/// </summary>
		public SettingForm()
		{
			this.InitializeComponent();
			this.comboBox_now_baud.Items.Add("2400");
			this.comboBox_now_baud.Items.Add("4800");
			this.comboBox_now_baud.Items.Add("7200");
			this.comboBox_now_baud.Items.Add("9600");
			this.comboBox_now_baud.Items.Add("19200");
			this.comboBox_now_baud.Items.Add("38400");
			this.comboBox_now_baud.Items.Add("57600");
			this.comboBox_now_baud.Items.Add("115200");
			this.comboBox_now_baud.Items.Add("230400");
			this.comboBox_now_baud.Items.Add("460800");
			this.comboBox_now_baud.Items.Add("921600");
			this.comboBox_baud.Items.Add("2400");
			this.comboBox_baud.Items.Add("4800");
			this.comboBox_baud.Items.Add("7200");
			this.comboBox_baud.Items.Add("9600");
			this.comboBox_baud.Items.Add("19200");
			this.comboBox_baud.Items.Add("38400");
			this.comboBox_baud.Items.Add("57600");
			this.comboBox_baud.Items.Add("115200");
			this.comboBox_baud.Items.Add("230400");
			this.comboBox_baud.Items.Add("460800");
			this.comboBox_baud.Items.Add("921600");
			this.comboBox_parity.Items.Add("non");
			this.comboBox_parity.Items.Add("even");
			this.comboBox_parity.Items.Add("odd");
			this.comboBox_stop.Items.Add("1");
			this.comboBox_stop.Items.Add("2");
			this.comboBox_now_parity.Items.Add("non");
			this.comboBox_now_parity.Items.Add("even");
			this.comboBox_now_parity.Items.Add("odd");
			this.comboBox_now_stop.Items.Add("1");
			this.comboBox_now_stop.Items.Add("2");
			// Lists the ports now so the first one can be preselected; the list is rebuilt again
			// on each drop-down.
			this.cmb_DropDown();
			if (this.comboBox_com.Items.Count > 0)
			{
				this.comboBox_com.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Runs once, because the handler unsubscribes itself on first activation. Index 7 is
		/// "115200" in the constructor's list, so current and target baud both start there, with no
		/// parity and one stop bit.
		/// </summary>
		private void SettingForm_Activated(object sender, EventArgs e)
		{
			this.Activated -= this.SettingForm_Activated;
			this.comboBox_now_baud.SelectedIndex = 7;
			this.comboBox_baud.SelectedIndex = 7;
			this.comboBox_parity.SelectedIndex = 0;
			this.comboBox_stop.SelectedIndex = 0;
			this.comboBox_now_stop.SelectedIndex = 0;
			this.comboBox_now_parity.SelectedIndex = 0;
			Console.WriteLine("Form1が表示されました");
		}

		/// <summary>
		/// Rebuilds the port list from SerialPort.GetPortNames on every drop-down; clearing the
		/// items also clears the current selection until the user picks again.
		/// </summary>
		private void cmb_DropDown(object sender, System.EventArgs e)
		{
			string[] portNames = SerialPort.GetPortNames();
			this.comboBox_com.Items.Clear();
			for (int i = 0; i < portNames.Length; i++)
			{
				this.comboBox_com.Items.Add(portNames[i]);
			}
		}

		/// <summary>
		/// Reads one reply and reports whether it starts with 0x02. The first Read blocks up to
		/// ReadTimeout for one char; the second takes whatever is already buffered, capped at 199
		/// so the 200-char buffer holds it. A timeout leaves count at 0 and yields false. Several
		/// callers use it only to drain pending input and ignore the result.
		/// </summary>
		private bool RcvCheck()
		{
			char[] buffer = new char[200];
			int count = 0;
			try
			{
				count = this.serialPort1.Read(buffer, 0, 1);
				count += this.serialPort1.Read(buffer, 1, System.Math.Min(199, this.serialPort1.BytesToRead));
			}
			catch (TimeoutException)
			{
			}
			if (count > 0 && buffer[0] == '\u0002')
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads one reply like RcvCheck and returns its text. It returns an empty string when
		/// nothing arrived or the first two chars are not 0x02 and 'C'. The text length comes from
		/// char 7 and the text starts at char 8, so a length of 4 copies chars 8 to 11.
		/// </summary>
		private string RcvStr()
		{
			char[] buffer = new char[200];
			int count = 0;
			string text = "";
			try
			{
				count = this.serialPort1.Read(buffer, 0, 1);
				count += this.serialPort1.Read(buffer, 1, System.Math.Min(199, this.serialPort1.BytesToRead));
			}
			catch (TimeoutException)
			{
			}
			if (count > 0 && buffer[0] == '\u0002' && buffer[1] == 'C')
			{
				for (int i = 0; i < buffer[7]; i++)
				{
					text += buffer[8 + i];
				}
				return text;
			}
			return text;
		}

		/// <summary>
		/// Writes the target settings over the current line settings. Order: event filter, name,
		/// PIN, parity and stop bits, baud, event filter again, reset. A missing reply after name,
		/// PIN, parity/stop or baud closes the port and stops there, so later steps are not sent.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			this.serialPort1.BaudRate = System.Convert.ToInt32((string)this.comboBox_now_baud.SelectedItem);
			switch (this.comboBox_now_stop.SelectedIndex)
			{
			case 0:
				this.serialPort1.StopBits = StopBits.One;
				this.textBox1.AppendText("※ONE stopbit\n");
				break;
			case 1:
				this.serialPort1.StopBits = StopBits.Two;
				this.textBox1.AppendText("※Two stopbit\n");
				break;
			}
			switch (this.comboBox_now_parity.SelectedIndex)
			{
			case 0:
				this.serialPort1.Parity = Parity.None;
				this.textBox1.AppendText("※None Parity\n");
				break;
			case 1:
				this.serialPort1.Parity = Parity.Even;
				this.textBox1.AppendText("※Even Parity\n");
				break;
			case 2:
				this.serialPort1.Parity = Parity.Odd;
				this.textBox1.AppendText("※Odd Parity\n");
				break;
			}
			if (this.comboBox_com.SelectedIndex >= 0)
			{
				this.serialPort1.PortName = (string)this.comboBox_com.SelectedItem;
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("COMポートが選択されていません。");
				return;
			}
			try
			{
				this.textBox1.AppendText("\n");
				this.textBox1.AppendText("------設定開始-----");
				this.textBox1.AppendText("\n");
				try
				{
					this.serialPort1.Open();
				}
				catch (UnauthorizedAccessException)
				{
					System.Windows.Forms.MessageBox.Show("COMポートが開けません");
					this.serialPort1.Close();
					return;
				}
				// Waits, drains any pending input, sends the event filter frame and drains its
				// reply; the results of these checks are ignored.
				Thread.Sleep(100);
				this.RcvCheck();
				Thread.Sleep(100);
				this.serialPort1.Write(this.Set_Event_Filter_Report_all_events_but_ACL_link, 0, this.Set_Event_Filter_Report_all_events_but_ACL_link.Length);
				Thread.Sleep(200);
				this.RcvCheck();
				// Frame layout: the seven header bytes, the name's chars each cast to a byte (low
				// 8 bits only), then 0 and 3. Byte 6 becomes length + 1, byte 3 becomes length +
				// 2, and byte 5 is the low 8 bits of bytes 1 to 4 summed. For "AB": 11 bytes, byte
				// 6 = 3, byte 3 = 4, byte 5 = 82 + 4 + 4 + 0 = 90.
				byte[] nameFrame = new byte[100];
				this.textBox1.AppendText("デバイス名変更\n");
				string name = this.textBox_NAME.Text;
				if (name.Length > 0)
				{
					// A name of 40 chars or more is cut to its first 40, so the frame is at most 7
					// + 40 + 2 = 49 bytes of the 100-byte buffer.
					if (name.Length > 39)
					{
						name = name.Substring(0, 40);
					}
					this.textBox1.AppendText(name + "\n");
					int nameFrameLength;
					for (nameFrameLength = 0; nameFrameLength < this.send_SetLocalName.Length; nameFrameLength++)
					{
						nameFrame[nameFrameLength] = this.send_SetLocalName[nameFrameLength];
					}
					for (int j = 0; j < name.Length; j++)
					{
						nameFrame[nameFrameLength] = (byte)name[j];
						nameFrameLength++;
					}
					nameFrame[nameFrameLength] = 0;
					nameFrameLength++;
					nameFrame[nameFrameLength] = 3;
					nameFrameLength++;
					nameFrame[6] = (byte)(name.Length + 1);
					nameFrame[3] = (byte)(name.Length + 2);
					byte nameSum = 0;
					nameSum += nameFrame[1];
					nameSum += nameFrame[2];
					nameSum += nameFrame[3];
					nameSum += nameFrame[4];
					nameFrame[5] = nameSum;
					this.serialPort1.Write(nameFrame, 0, nameFrameLength);
					// The wait grows as the current baud's list position falls. With 11 entries,
					// index 7 (115200) waits 100 × (12 − 7) = 500 ms and index 0 (2400) waits 1200
					// ms.
					Thread.Sleep(100 * (this.comboBox_now_baud.Items.Count + 1 - this.comboBox_now_baud.SelectedIndex));
					if (!this.RcvCheck())
					{
						System.Windows.Forms.MessageBox.Show("エラー 通信設定をご確認ください。");
						this.serialPort1.Close();
						return;
					}
				}
				else
				{
					this.textBox1.AppendText("未入力ですので変更しません\n");
				}
				// Same layout as the name frame but with no 0 before the closing 3, and the PIN is
				// cut to 16 chars. Byte 6 = length, byte 3 = length + 1, byte 5 is the same
				// low-8-bit sum. For "0000": 12 bytes, byte 6 = 4, byte 3 = 5, byte 5 = 82 + 23 +
				// 5 + 0 = 110.
				byte[] pinFrame = new byte[100];
				this.textBox1.AppendText("PINコード変更\n");
				string pin = this.textBox_PIN.Text;
				if (pin.Length > 0)
				{
					if (pin.Length > 16)
					{
						pin = pin.Substring(0, 16);
					}
					this.textBox1.AppendText(pin + "\n");
					int pinFrameLength;
					for (pinFrameLength = 0; pinFrameLength < this.send_SetFixedPIN.Length; pinFrameLength++)
					{
						pinFrame[pinFrameLength] = this.send_SetFixedPIN[pinFrameLength];
					}
					for (int k = 0; k < pin.Length; k++)
					{
						pinFrame[pinFrameLength] = (byte)pin[k];
						pinFrameLength++;
					}
					pinFrame[pinFrameLength] = 3;
					pinFrameLength++;
					pinFrame[6] = (byte)pin.Length;
					pinFrame[3] = (byte)(pin.Length + 1);
					byte pinSum = 0;
					pinSum += pinFrame[1];
					pinSum += pinFrame[2];
					pinSum += pinFrame[3];
					pinSum += pinFrame[4];
					pinFrame[5] = pinSum;
					this.serialPort1.Write(pinFrame, 0, pinFrameLength);
					Thread.Sleep(100 * (this.comboBox_now_baud.Items.Count + 1 - this.comboBox_now_baud.SelectedIndex));
					if (!this.RcvCheck())
					{
						System.Windows.Forms.MessageBox.Show("エラー 通信設定をご確認ください。");
						this.serialPort1.Close();
						return;
					}
				}
				else
				{
					this.textBox1.AppendText("未入力ですので変更しません\n");
				}
				this.textBox1.AppendText("パリティ、ストップビット変更\n");
				// The parity and stop-bit indexes go straight into bytes 6 and 7, so the
				// constructor's item order decides the values sent.
				this.send_ChangeParityStop[6] = (byte)this.comboBox_parity.SelectedIndex;
				this.send_ChangeParityStop[7] = (byte)this.comboBox_stop.SelectedIndex;
				this.serialPort1.Write(this.send_ChangeParityStop, 0, this.send_ChangeParityStop.Length);
				Thread.Sleep(100 * (this.comboBox_now_baud.Items.Count + 1 - this.comboBox_now_baud.SelectedIndex));
				// A missing reply closes the port here. The baud step sits in the else branch, so
				// nothing more is sent.
				if (!this.RcvCheck())
				{
					System.Windows.Forms.MessageBox.Show("エラー");
					this.serialPort1.Close();
				}
				else
				{
					this.textBox1.AppendText("ボーレート変更\n");
					// As with parity, the index into comboBox_baud is the value sent. Adding,
					// removing or reordering baud items changes what the module is set to.
					this.send_ChangeUART[6] = (byte)this.comboBox_baud.SelectedIndex;
					this.serialPort1.Write(this.send_ChangeUART, 0, this.send_ChangeUART.Length);
					Thread.Sleep(100 * (this.comboBox_now_baud.Items.Count + 1 - this.comboBox_now_baud.SelectedIndex));
					if (!this.RcvCheck())
					{
						System.Windows.Forms.MessageBox.Show("エラー 通信設定をご確認ください。");
						this.serialPort1.Close();
					}
					else
					{
						// The filter chosen by checkBox_LinkReport is sent without checking a
						// reply. The reset frame follows, and after 1 s any reply is drained and
						// ignored before the port closes.
						if (this.checkBox_LinkReport.Checked)
						{
							this.textBox1.AppendText("リンク通知無効化\n");
							this.serialPort1.Write(this.Set_Event_Filter_No_events_UART_break, 0, this.Set_Event_Filter_No_events_UART_break.Length);
						}
						else
						{
							this.textBox1.AppendText("リンク通有効化\n");
							this.serialPort1.Write(this.Set_Event_Filter_Report_all_events_but_ACL_link, 0, this.Set_Event_Filter_Report_all_events_but_ACL_link.Length);
						}
						this.textBox1.AppendText("リセット\n");
						this.serialPort1.Write(this.send_Reset, 0, this.send_Reset.Length);
						Thread.Sleep(1000);
						this.RcvCheck();
						this.serialPort1.Close();
						System.Windows.Forms.MessageBox.Show("書き込みが完了しました。");
					}
				}
			}
			catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException || ex is TimeoutException)
			{
				// Write and Read errors from any step land here, and the port is closed so a later
				// handler can open it again.
				System.Windows.Forms.MessageBox.Show("エラー");
				this.serialPort1.Close();
			}
		}

		/// <summary>
		/// Reads the module's stored name and PIN over the current line settings. On success it
		/// copies those line settings into the target combos.
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
			// The loop ends on a successful open. It returns when no port is selected or the port
			// cannot be opened.
			while (true)
			{
				this.serialPort1.BaudRate = System.Convert.ToInt32((string)this.comboBox_now_baud.SelectedItem);
				switch (this.comboBox_now_stop.SelectedIndex)
				{
				case 0:
					this.serialPort1.StopBits = StopBits.One;
					this.textBox1.AppendText("※ONE stopbit\n");
					break;
				case 1:
					this.serialPort1.StopBits = StopBits.Two;
					this.textBox1.AppendText("※Two stopbit\n");
					break;
				}
				switch (this.comboBox_now_parity.SelectedIndex)
				{
				case 0:
					this.serialPort1.Parity = Parity.None;
					this.textBox1.AppendText("※None Parity\n");
					break;
				case 1:
					this.serialPort1.Parity = Parity.Even;
					this.textBox1.AppendText("※Even Parity\n");
					break;
				case 2:
					this.serialPort1.Parity = Parity.Odd;
					this.textBox1.AppendText("※Odd Parity\n");
					break;
				}
				if (this.comboBox_com.SelectedIndex >= 0)
				{
					this.serialPort1.PortName = (string)this.comboBox_com.SelectedItem;
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("COMポートが選択されていません。");
					return;
				}
				try
				{
					this.serialPort1.Open();
				}
				catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException)
				{
					System.Windows.Forms.MessageBox.Show("COMポートが開けませんでした。現在の通信設定を取得しなおしてください。");
					this.serialPort1.Close();
					return;
				}
				break;
			}
			try
			{
				this.textBox1.AppendText("\n");
				this.textBox1.AppendText("------設定開始-----");
				this.textBox1.AppendText("\n");
				// Waits 500 ms and drains input twice before the first command, then sends the
				// event filter frame and drains its reply.
				Thread.Sleep(500);
				this.RcvCheck();
				Thread.Sleep(100);
				this.RcvCheck();
				this.serialPort1.Write(this.Set_Event_Filter_Report_all_events_but_ACL_link, 0, this.Set_Event_Filter_Report_all_events_but_ACL_link.Length);
				Thread.Sleep(100);
				this.RcvCheck();
				string name;
				this.textBox1.AppendText("デバイス名読み込み\n");
				this.serialPort1.Write(this.send_ReadLocalDeviceName, 0, this.send_ReadLocalDeviceName.Length);
				// Read waits use +2 where button1_Click uses +1: at index 7 this is 100 × (13 − 7)
				// = 600 ms.
				Thread.Sleep(100 * (this.comboBox_now_baud.Items.Count + 2 - this.comboBox_now_baud.SelectedIndex));
				name = this.RcvStr();
				// An empty result means no reply or an unexpected start, so the read stops before
				// asking for the PIN.
				if (name.Length <= 0)
				{
					System.Windows.Forms.MessageBox.Show("エラー 現在の通信設定を取得しなおしてください。");
					this.serialPort1.Close();
					return;
				}
				this.textBox_NAME.Text = name;
				this.textBox1.AppendText("PINコード読み込み\n");
				this.serialPort1.Write(this.send_GetFixedPIN, 0, this.send_GetFixedPIN.Length);
				Thread.Sleep(100 * (this.comboBox_now_baud.Items.Count + 2 - this.comboBox_now_baud.SelectedIndex));
				string pin = this.RcvStr();
				if (pin.Length <= 0)
				{
					System.Windows.Forms.MessageBox.Show("エラー 現在の通信設定を取得しなおしてください。");
					this.serialPort1.Close();
				}
				else
				{
					this.textBox_PIN.Text = pin;
					// Drains anything left after the PIN reply before the filter frame goes out.
					this.RcvCheck();
					if (this.checkBox_LinkReport.Checked)
					{
						this.textBox1.AppendText("リンク通知無効化\n");
						this.serialPort1.Write(this.Set_Event_Filter_No_events_UART_break, 0, this.Set_Event_Filter_No_events_UART_break.Length);
					}
					else
					{
						this.textBox1.AppendText("リンク通有効化\n");
						this.serialPort1.Write(this.Set_Event_Filter_Report_all_events_but_ACL_link, 0, this.Set_Event_Filter_Report_all_events_but_ACL_link.Length);
					}
					this.serialPort1.Close();
					// Copying the current settings into the targets means a following write leaves
					// the line settings as they are unless the user edits them.
					this.comboBox_baud.SelectedIndex = this.comboBox_now_baud.SelectedIndex;
					this.comboBox_parity.SelectedIndex = this.comboBox_now_parity.SelectedIndex;
					this.comboBox_stop.SelectedIndex = this.comboBox_now_stop.SelectedIndex;
					System.Windows.Forms.MessageBox.Show("読み込みが完了しました。");
				}
			}
			catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException || ex is TimeoutException)
			{
				System.Windows.Forms.MessageBox.Show("エラー");
				this.serialPort1.Close();
			}
		}

		/// <summary>
		/// Loads fixed target values (index 7 "115200", no parity, one stop bit, name and PIN) and
		/// writes them at once. button1_Click does not use its sender or event args, so passing
		/// nulls works.
		/// </summary>
		private void button3_Click(object sender, EventArgs e)
		{
			this.comboBox_baud.SelectedIndex = 7;
			this.comboBox_parity.SelectedIndex = 0;
			this.comboBox_stop.SelectedIndex = 0;
			this.textBox_NAME.Text = "VS_BT001";
			this.textBox_PIN.Text = "0000";
			this.button1_Click(null, null);
		}

		private void SettingForm_Load(object sender, System.EventArgs e)
		{
		}

		private void cmb_DropDown()
		{
			this.cmb_DropDown(null, null);
		}

		/// <summary>
		/// Finds the module's current line settings by trying each stop-bit count (outer loop),
		/// parity (middle) and baud from comboBox_now_baud (inner), at most 2 × 3 × 11 = 66 tries.
		/// Each try opens the port, drains, sends the filter frame and the PIN request, and waits
		/// 50 ms for a reply that starts with 0x02.
		/// </summary>
		private bool getConfig()
		{
			char[] buffer = new char[200];
			if (this.comboBox_com.SelectedIndex >= 0)
			{
				this.serialPort1.PortName = (string)this.comboBox_com.SelectedItem;
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("COMポートが選択されていません。");
				return false;
			}
			for (int i = 0; i < 2; i++)
			{
				switch (i)
				{
				case 0:
					this.serialPort1.StopBits = StopBits.One;
					this.textBox1.AppendText("※ONE stopbit\n");
					break;
				case 1:
					this.serialPort1.StopBits = StopBits.Two;
					this.textBox1.AppendText("※Two stopbit\n");
					break;
				}
				for (int j = 0; j < 3; j++)
				{
					switch (j)
					{
					case 0:
						this.serialPort1.Parity = Parity.None;
						this.textBox1.AppendText("※None Parity\n");
						break;
					case 1:
						this.serialPort1.Parity = Parity.Even;
						this.textBox1.AppendText("※Even Parity\n");
						break;
					case 2:
						this.serialPort1.Parity = Parity.Odd;
						this.textBox1.AppendText("※Odd Parity\n");
						break;
					}
					for (int k = 0; k < this.comboBox_now_baud.Items.Count; k++)
					{
						this.serialPort1.BaudRate = System.Convert.ToInt32((string)this.comboBox_now_baud.Items[k]);
						this.textBox1.AppendText("Boadrate" + this.comboBox_now_baud.Items[k] + "\n");
						try
						{
							try
							{
								// An access error ends the whole scan with false; timeouts and I/O
								// errors below end only the current try.
								this.serialPort1.Open();
							}
							catch (UnauthorizedAccessException)
							{
								System.Windows.Forms.MessageBox.Show("COMポートが開けません");
								this.serialPort1.Close();
								return false;
							}
							this.RcvCheck();
							this.serialPort1.Write(this.Set_Event_Filter_Report_all_events_but_ACL_link, 0, this.Set_Event_Filter_Report_all_events_but_ACL_link.Length);
							Thread.Sleep(100);
							this.RcvCheck();
							this.serialPort1.Write(this.send_GetFixedPIN, 0, this.send_GetFixedPIN.Length);
							Thread.Sleep(50);
							int count = 0;
							try
							{
								count = this.serialPort1.Read(buffer, 0, 1);
								count += this.serialPort1.Read(buffer, 1, System.Math.Min(199, this.serialPort1.BytesToRead));
							}
							catch (TimeoutException)
							{
							}
							// The loop counters equal the "now" combo indexes, so i, j and k
							// select the found stop bits, parity and baud. The link filter is then
							// applied and, after 200 ms, the port closed.
							if (count > 0 && buffer[0] == '\u0002')
							{
								this.textBox1.AppendText("OK!!\n");
								this.comboBox_now_baud.SelectedIndex = k;
								this.comboBox_now_parity.SelectedIndex = j;
								this.comboBox_now_stop.SelectedIndex = i;
								if (this.checkBox_LinkReport.Checked)
								{
									this.textBox1.AppendText("リンク通知無効化\n");
									this.serialPort1.Write(this.Set_Event_Filter_No_events_UART_break, 0, this.Set_Event_Filter_No_events_UART_break.Length);
								}
								else
								{
									this.textBox1.AppendText("リンク通有効化\n");
									this.serialPort1.Write(this.Set_Event_Filter_Report_all_events_but_ACL_link, 0, this.Set_Event_Filter_Report_all_events_but_ACL_link.Length);
								}
								Thread.Sleep(200);
								this.serialPort1.Close();
								return true;
							}
							// No valid reply: the port is closed so the next try can open it with
							// new settings.
							this.serialPort1.Close();
						}
						catch (Exception ex) when (ex is TimeoutException || ex is System.IO.IOException)
						{
							this.serialPort1.Close();
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Runs the probe and logs success; on failure the "now" combos keep their previous values,
		/// since getConfig sets them only on a reply.
		/// </summary>
		private void button_B_Click(object sender, EventArgs e)
		{
			if (!this.getConfig())
			{
				System.Windows.Forms.MessageBox.Show("エラー\u3000設定が取得できません。");
				return;
			}
			this.textBox1.AppendText("設定取得完了");
		}

		private void groupBox2_Enter(object sender, EventArgs e)
		{
		}

		private void groupBox1_Enter(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Disposes the designer container, which also holds serialPort1 because it was created
		/// with this.components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and hooks up the Click, DropDown, Load and Activated handlers. The
		/// ReadTimeout of 100 ms set here limits how long each first Read in RcvCheck, RcvStr and
		/// getConfig blocks.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(SettingForm));
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
			this.button3 = new System.Windows.Forms.Button();
			this.comboBox_now_baud = new System.Windows.Forms.ComboBox();
			this.comboBox_com = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBox_baud = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBox_parity = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.comboBox_stop = new System.Windows.Forms.ComboBox();
			this.textBox_NAME = new System.Windows.Forms.TextBox();
			this.textBox_PIN = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.button_B = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox_now_stop = new System.Windows.Forms.ComboBox();
			this.comboBox_now_parity = new System.Windows.Forms.ComboBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBox_LinkReport = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			base.SuspendLayout();
			this.button1.Location = new System.Drawing.Point(6, 213);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(95, 33);
			this.button1.TabIndex = 0;
			this.button1.Text = "設定の書込み";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			this.button2.Location = new System.Drawing.Point(117, 213);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(95, 33);
			this.button2.TabIndex = 1;
			this.button2.Text = "設定の読込";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			this.textBox1.Location = new System.Drawing.Point(9, 135);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(182, 111);
			this.textBox1.TabIndex = 2;
			this.serialPort1.PortName = "COM3";
			this.serialPort1.ReadTimeout = 100;
			this.button3.Location = new System.Drawing.Point(325, 8);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(95, 27);
			this.button3.TabIndex = 5;
			this.button3.Text = "出荷時に戻す";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			this.comboBox_now_baud.Location = new System.Drawing.Point(87, 19);
			this.comboBox_now_baud.Name = "comboBox_now_baud";
			this.comboBox_now_baud.Size = new System.Drawing.Size(98, 20);
			this.comboBox_now_baud.TabIndex = 6;
			this.comboBox_com.FormattingEnabled = true;
			this.comboBox_com.Location = new System.Drawing.Point(135, 12);
			this.comboBox_com.Name = "comboBox_com";
			this.comboBox_com.Size = new System.Drawing.Size(68, 20);
			this.comboBox_com.TabIndex = 7;
			this.comboBox_com.DropDown += new System.EventHandler(this.cmb_DropDown);
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 15);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(58, 12);
			this.label2.TabIndex = 9;
			this.label2.Text = "COMポート";
			this.comboBox_baud.Location = new System.Drawing.Point(104, 22);
			this.comboBox_baud.Name = "comboBox_baud";
			this.comboBox_baud.Size = new System.Drawing.Size(98, 20);
			this.comboBox_baud.TabIndex = 10;
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 25);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(52, 12);
			this.label3.TabIndex = 11;
			this.label3.Text = "ボーレート";
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 51);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(38, 12);
			this.label4.TabIndex = 13;
			this.label4.Text = "パリティ";
			this.comboBox_parity.Location = new System.Drawing.Point(104, 48);
			this.comboBox_parity.Name = "comboBox_parity";
			this.comboBox_parity.Size = new System.Drawing.Size(98, 20);
			this.comboBox_parity.TabIndex = 12;
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 77);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(61, 12);
			this.label5.TabIndex = 15;
			this.label5.Text = "ストップビット";
			this.comboBox_stop.Location = new System.Drawing.Point(104, 74);
			this.comboBox_stop.Name = "comboBox_stop";
			this.comboBox_stop.Size = new System.Drawing.Size(98, 20);
			this.comboBox_stop.TabIndex = 14;
			this.textBox_NAME.Location = new System.Drawing.Point(104, 100);
			this.textBox_NAME.Multiline = true;
			this.textBox_NAME.Name = "textBox_NAME";
			this.textBox_NAME.Size = new System.Drawing.Size(98, 44);
			this.textBox_NAME.TabIndex = 16;
			this.textBox_NAME.Text = "CYLARIA-BT001";
			this.textBox_PIN.Location = new System.Drawing.Point(104, 153);
			this.textBox_PIN.Multiline = true;
			this.textBox_PIN.Name = "textBox_PIN";
			this.textBox_PIN.Size = new System.Drawing.Size(98, 20);
			this.textBox_PIN.TabIndex = 17;
			this.textBox_PIN.Text = "0000";
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 104);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(55, 12);
			this.label6.TabIndex = 18;
			this.label6.Text = "デバイス名";
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(14, 156);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(50, 12);
			this.label7.TabIndex = 19;
			this.label7.Text = "PINコード";
			this.button_B.Location = new System.Drawing.Point(9, 100);
			this.button_B.Name = "button_B";
			this.button_B.Size = new System.Drawing.Size(176, 29);
			this.button_B.TabIndex = 20;
			this.button_B.Text = "現在の通信設定を取得";
			this.button_B.UseVisualStyleBackColor = true;
			this.button_B.Click += new System.EventHandler(this.button_B_Click);
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(7, 48);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(38, 12);
			this.label8.TabIndex = 21;
			this.label8.Text = "パリティ";
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(7, 22);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(52, 12);
			this.label9.TabIndex = 22;
			this.label9.Text = "ボーレート";
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 74);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(61, 12);
			this.label1.TabIndex = 23;
			this.label1.Text = "ストップビット";
			this.comboBox_now_stop.Location = new System.Drawing.Point(87, 71);
			this.comboBox_now_stop.Name = "comboBox_now_stop";
			this.comboBox_now_stop.Size = new System.Drawing.Size(98, 20);
			this.comboBox_now_stop.TabIndex = 24;
			this.comboBox_now_parity.Location = new System.Drawing.Point(87, 45);
			this.comboBox_now_parity.Name = "comboBox_now_parity";
			this.comboBox_now_parity.Size = new System.Drawing.Size(98, 20);
			this.comboBox_now_parity.TabIndex = 25;
			this.groupBox1.Controls.Add(this.checkBox_LinkReport);
			this.groupBox1.Controls.Add(this.textBox_PIN);
			this.groupBox1.Controls.Add(this.comboBox_baud);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.comboBox_parity);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.comboBox_stop);
			this.groupBox1.Controls.Add(this.button2);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.textBox_NAME);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Location = new System.Drawing.Point(218, 38);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(218, 252);
			this.groupBox1.TabIndex = 26;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "設定";
			this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
			this.checkBox_LinkReport.AutoSize = true;
			this.checkBox_LinkReport.Checked = true;
			this.checkBox_LinkReport.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox_LinkReport.Location = new System.Drawing.Point(16, 179);
			this.checkBox_LinkReport.Name = "checkBox_LinkReport";
			this.checkBox_LinkReport.Size = new System.Drawing.Size(193, 16);
			this.checkBox_LinkReport.TabIndex = 28;
			this.checkBox_LinkReport.Text = "リンク確立時のレポートを送信しない";
			this.checkBox_LinkReport.UseVisualStyleBackColor = true;
			this.groupBox2.Controls.Add(this.button_B);
			this.groupBox2.Controls.Add(this.comboBox_now_baud);
			this.groupBox2.Controls.Add(this.comboBox_now_parity);
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.comboBox_now_stop);
			this.groupBox2.Controls.Add(this.textBox1);
			this.groupBox2.Controls.Add(this.label9);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(12, 38);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(200, 252);
			this.groupBox2.TabIndex = 27;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "シリアル通信設定";
			this.groupBox2.Enter += new System.EventHandler(this.groupBox2_Enter);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(443, 302);
			base.Controls.Add(this.groupBox2);
			base.Controls.Add(this.groupBox1);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.comboBox_com);
			base.Controls.Add(this.button3);
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "SettingForm";
			this.Text = "CYLARIA-BTプログラマ\u3000ver1.3";
			base.Load += new System.EventHandler(this.SettingForm_Load);
			base.Activated += new System.EventHandler(this.SettingForm_Activated);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
