#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows.Forms;

using Microsoft.VisualBasic;

#endregion


namespace TransmitDoc
{
	public class Transmit : System.Windows.Forms.Form
	{
		public string IPAddress;
		private long uploadMaxSize;
		public int parentCenterX;
		public int parentCenterY;
		private readonly Connection connection = new Connection();
		private readonly GetFileSize getFileSize = new GetFileSize();
		[DllImport("user32.dll", CharSet=CharSet.Auto)] static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr hWnd);
		private Thread thread;

		private IContainer components;
		private Label TransmitInfo;
		private Button CancelButton;
		public Label label1;
		public ProgressBar progressBar;

		public Transmit()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}

		public void Transmit_Load(object sender, System.EventArgs e)
		{
			string[] stArry = Environment.GetCommandLineArgs();
			foreach (string arg in stArry){
				Console.Write("{0} ",arg);
			}
			Console.WriteLine();
			Console.WriteLine("argv.Length: {0}",stArry.Length);
			
			// Values are read from indices 2, 4, 6 and 8, with index 0 being the executable path.
			// Fewer than nine arguments throw IndexOutOfRangeException, and a non-numeric position
			// throws FormatException from int.Parse.
			connection.FilePath = stArry[2];
			connection.IPAddress = stArry[4];
			parentCenterX = int.Parse(stArry[6]);
			parentCenterY = int.Parse(stArry[8]);
			// DEL is set only when there are exactly ten arguments.
			if (stArry.Length == 10) connection.DEL = stArry[9];
			Console.WriteLine("parentPotision: ({0}, {1})", parentCenterX, parentCenterY);

			/// 転送ウィンドウの場所の移動 (初期化)
			this.Left = parentCenterX - this.Width/2;
			this.Top = parentCenterY - this.Height/2;
			
			/// 接続情報をConnectionクラスに登録
			connection.transmit = this;
			
			Activate();
		}
		
		void CancelButton_Click(object sender, EventArgs e)
		{
			// Cleared before the connection is ended and the form closed.
			connection.transmitEnable = false;
			Console.WriteLine("CancelButton_Click - 転送は中断されました。");
			connection.EndDisConnection();
			Close();
		}

		void Transmit_Shown(object sender, EventArgs e)
		{
			/// 転送情報の取得
			thread = new Thread(connection.GetParameter);
			thread.IsBackground = true;
			thread.Start();
		}

		private delegate void TransmitDuplicationShowCallback(TransmitDuplication transmitDup);
		/// <summary>
		/// 転送ウィンドウ表示
		/// </summary>
		/// <param name="transmitDup">表示するダイアログ</param>
		public void TransmitDuplicationShow(TransmitDuplication transmitDup)
		{
			/// InvokeRequired required compares the thread ID of the
			/// calling thread to the thread ID of the creating thread.
			/// If these threads are different, it returns true.
			if (this.InvokeRequired){
				TransmitDuplicationShowCallback d = new TransmitDuplicationShowCallback(TransmitDuplicationShow);
				// Invoke is synchronous, so the calling worker stays blocked until the modal
				// dialog is closed.
				this.Invoke(d, new object[] {transmitDup});
			}else{
				transmitDup.ShowDialog(this);
			}
		}

		private delegate void SetTextCallback(string text);
		/// <summary>
		/// 転送ウィンドウに調査フェーズ情報を表示
		/// </summary>
		/// <param name="text">Text property on "Transmit"</param>
		public void SetText(string text)
		{
			/// InvokeRequired required compares the thread ID of the
			/// calling thread to the thread ID of the creating thread.
			/// If these threads are different, it returns true.
			if (this.label1.InvokeRequired){
				SetTextCallback d = new SetTextCallback(SetText);
				this.Invoke(d, new object[] { text });
			}else{
				this.label1.Text = text;
				// Update repaints at once, so the text appears even while the UI thread is kept
				// busy by further Invoke calls.
				this.label1.Update();
			}
		}
		
		/// <summary>
		/// マスストレージ容量の取得
		/// </summary>
		/// <param name="maxDataSize">転送可能なマスストレージ容量</param>
		public void GetDataSize(long maxDataSize)
		{
			Console.WriteLine("GetDataSize - 転送容量: {0} byte", maxDataSize);
			// Must run before GetTransmitDataSize, which divides by this value.
			uploadMaxSize = maxDataSize;
		}
			
		/// <summary>
		/// 転送容量の取得
		/// </summary>
		/// <param name="uploadSize">転送容量</param>
		public void GetTransmitDataSize(long uploadSize)
		{
			// Integer percentage of the total, truncated, e.g. 512 of 2048 bytes gives 25.
			// GetDataSize must have set a non-zero uploadMaxSize first, or this throws
			// DivideByZeroException. Sent bytes above the total give more than 100.
			long parsent = (100 * uploadSize) / uploadMaxSize;

			SetProgressBarValue(parsent);
		
			// The unit is taken from the total so both sizes in the status text use the same unit.
			string unit = getFileSize.GetFormatUnitString(uploadMaxSize);
			string uploadSizeStr = getFileSize.GetFormatUnitSizeString(uploadSize, unit);
			string uploadMaxSizeStr = getFileSize.GetFormatSizeString(uploadMaxSize, true);
			Console.WriteLine("GetTransmitDataSize - 転送済み容量: {0}/{1}", uploadSizeStr, uploadMaxSizeStr);
			SetTransmitInfoText(uploadSizeStr + "/" + uploadMaxSizeStr + " (" + parsent.ToString() + "%) ");
		}

		private delegate void SetProgressBarValueCallback(long parsent);
		/// <summary>
		/// 転送具合のバーの変更
		/// </summary>
		/// <param name="parsent">転送済みの割合 (%)</param>
		public void SetProgressBarValue(long parsent)
		{
			/// InvokeRequired required compares the thread ID of the
			/// calling thread to the thread ID of the creating thread.
			/// If these threads are different, it returns true.
			if (this.progressBar.InvokeRequired){
				SetProgressBarValueCallback d = new SetProgressBarValueCallback(SetProgressBarValue);
				this.Invoke(d, new object[] { parsent });
			}else{
				// The bar keeps its default range of 0 to 100, and a value outside it makes the
				// setter throw ArgumentOutOfRangeException.
				this.progressBar.Value = (int)parsent;
				this.progressBar.Update();
			}
		}

		private delegate void SetTransmitInfoTextCallback(string status);
		public void SetTransmitInfoText(string status)
		{
			/// InvokeRequired required compares the thread ID of the
			/// calling thread to the thread ID of the creating thread.
			/// If these threads are different, it returns true.
			if (this.TransmitInfo.InvokeRequired){
				SetTransmitInfoTextCallback d = new SetTransmitInfoTextCallback(SetTransmitInfoText);
				this.Invoke(d, new object[] { status });
			}else{
				this.TransmitInfo.Text = status;
				this.TransmitInfo.Update();
			}
		}

		private delegate void TransmitCloseCallback();
		public void TransmitClose()
		{
			/// InvokeRequired required compares the thread ID of the
			/// calling thread to the thread ID of the creating thread.
			/// If these threads are different, it returns true.
			if (this.InvokeRequired){
				try{
					TransmitCloseCallback d = new TransmitCloseCallback(TransmitClose);
					this.Invoke(d, new object[] { });
				}catch(ObjectDisposedException e){
					Console.WriteLine(e);
					thread.Abort();
					Close();
					// Both paths end the process with exit code 1.
					Environment.Exit(1);
				}
			}else{
				thread.Abort();
				Close();
				Environment.Exit(1);
			}
		}
		
		
		private delegate void ShowExitMessageCallback();
		/// <summary>
		/// 転送成功
		/// </summary>
		public void ShowExitMessage()
		{
			/// InvokeRequired required compares the thread ID of the
			/// calling thread to the thread ID of the creating thread.
			/// If these threads are different, it returns true.
			if (this.InvokeRequired){
				ShowExitMessageCallback d = new ShowExitMessageCallback(ShowExitMessage);
				this.Invoke(d, new object[] { });
			}else{
				MessageBox.Show("転送が完了しました。", "転送完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
				this.Invalidate();    //再描画処理
				Update();   //画面更新
			}
		}
		
		private delegate void ShowErrorMessageCallback(int i, string fileName);
		/// <summary>
		/// 転送エラー表示
		/// </summary>
		/// <param name="i">エラー番号</param>
		/// <param name="fileName">ファイル名</param>
		public void ShowErrorMessage(int i, string fileName)
		{
			/// InvokeRequired required compares the thread ID of the
			/// calling thread to the thread ID of the creating thread.
			/// If these threads are different, it returns true.
			if (this.InvokeRequired){
				ShowErrorMessageCallback d = new ShowErrorMessageCallback(ShowErrorMessage);
				this.Invoke(d, new object[] { i, fileName });
			}else{
				// Codes not listed here show no message at all.
				switch(i){
					case 1:{
						DialogResult ret = MessageBox.Show("EDT001：転送できません。\nネットワークに接続されていることをご確認下さい。\n", "転送エラー", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
						switch(ret){
							case DialogResult.Abort:
								break;
							case DialogResult.Retry:
								// This runs on the UI thread, and a worker that called through
								// Invoke stays blocked until it returns.
								connection.GetPhoneInfo(fileName);
								break;
							case DialogResult.Cancel:
								connection.EndDisConnection();
								break;
						}
						}
						break;
					case 2:
						MessageBox.Show("EDT002：転送ファイルが見つかりませんでした。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case 3:
						MessageBox.Show("EDT003：スマートフォンへの転送可能枚数は合計1000枚までです。スマートフォン側のストレージ枚数をご確認下さい。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case 4:
						MessageBox.Show("EDT004：2GBを超えるファイルは転送できません。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case 5:
						MessageBox.Show("EDT005：スマートフォン側のストレージ容量が不足しています。ストレージ容量をご確認下さい。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case 6:
						MessageBox.Show("EDT006：スマートフォンのストレージへの書き込みに失敗しました。スマートフォン側のストレージがマウントされていて、その容量が十分かご確認下さい。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case 7:
						MessageBox.Show("EDT007：他のPCで転送中です。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case 8:
						MessageBox.Show("EDT008：スマートフォン側のアプリケーションのバージョンが異なります。最新バージョンにアップデートして下さい。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
					case 9:{
						DialogResult ret = MessageBox.Show("EDT009：転送は中断されました。\n", "転送エラー", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
						switch(ret){
							case DialogResult.Abort:
								break;
							case DialogResult.Retry:
								connection.GetPhoneInfo(fileName);
								break;
							case DialogResult.Cancel:
								connection.EndDisConnection();
								break;
						}
						}
						break;
					case 20:
						MessageBox.Show("EDT020：未知のエラーです。", "転送エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						break;
				}
			}
		}

		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null){
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Transmit));
			this.progressBar = new ProgressBar();
			this.TransmitInfo = new Label();
			this.CancelButton = new Button();
			this.label1 = new Label();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			this.progressBar.Location = new Point(12, 35);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(360, 26);
			this.progressBar.TabIndex = 0;
			// 
			// TransmitInfo
			// 
			this.TransmitInfo.AutoEllipsis = true;
			this.TransmitInfo.Font = new Font("MS UI Gothic", 12F);
			this.TransmitInfo.Location = new Point(15, 81);
			this.TransmitInfo.Name = "TransmitInfo";
			this.TransmitInfo.Size = new Size(231, 22);
			this.TransmitInfo.TabIndex = 1;
			this.TransmitInfo.Text = "0/0 (0%)";
			// 
			// CancelButton
			// 
			this.CancelButton.Location = new Point(252, 76);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new Size(120, 30);
			this.CancelButton.TabIndex = 2;
			this.CancelButton.Text = "中止";
			this.CancelButton.UseVisualStyleBackColor = true;
			this.CancelButton.Click += new EventHandler(this.CancelButton_Click);
			// 
			// label1
			// 
			this.label1.AutoEllipsis = true;
			this.label1.Font = new Font("MS UI Gothic", 10F);
			this.label1.Location = new Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new Size(363, 14);
			this.label1.TabIndex = 3;
			this.label1.UseMnemonic = false;
			this.label1.Text = "転送開始前";
			// 
			// Transmit
			// 
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(384, 112);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.TransmitInfo);
			this.Controls.Add(this.progressBar);
			this.Cursor = Cursors.Default;
			this.DoubleBuffered = true;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Transmit";
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "転送中";
			this.Load += new EventHandler(this.Transmit_Load);
			this.Shown += new EventHandler(this.Transmit_Shown);
			this.ResumeLayout(false);
		}
	}
}
