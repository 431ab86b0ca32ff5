/*
 * Overwrite question: Overwrite or Enter returns DialogResult.OK, and Cancel or Escape returns
 * DialogResult.Cancel. With no ControlBox, these are the only ways to close it.
 */
#region Using Directives

using System.Drawing;
using System.Windows.Forms;

#endregion


namespace TransmitDoc
{
	/// <summary>
	/// 同名ファイルの上書き確認ダイアログ (上書き: DialogResult.OK, キャンセル: DialogResult.Cancel)
	/// </summary>
	public class TransmitDuplication : System.Windows.Forms.Form
	{
		private Label message;
		private Button OverwriteButton;
		private Button CancelDupButton;

		public TransmitDuplication()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.message = new Label();
			this.OverwriteButton = new Button();
			this.CancelDupButton = new Button();
			this.SuspendLayout();
			// 
			// message
			// 
			this.message.Font = new Font("MS UI Gothic", 10F);
			this.message.Location = new Point(12, 12);
			this.message.Name = "message";
			this.message.Size = new Size(360, 40);
			this.message.Text = "スマートフォンに同じ名前のファイルがあります。\n上書きしますか？";
			// 
			// OverwriteButton
			// 
			this.OverwriteButton.DialogResult = DialogResult.OK;
			this.OverwriteButton.Location = new Point(126, 60);
			this.OverwriteButton.Name = "OverwriteButton";
			this.OverwriteButton.Size = new Size(120, 30);
			this.OverwriteButton.TabIndex = 0;
			this.OverwriteButton.Text = "上書き";
			// 
			// CancelDupButton
			// 
			this.CancelDupButton.DialogResult = DialogResult.Cancel;
			this.CancelDupButton.Location = new Point(252, 60);
			this.CancelDupButton.Name = "CancelDupButton";
			this.CancelDupButton.Size = new Size(120, 30);
			this.CancelDupButton.TabIndex = 1;
			this.CancelDupButton.Text = "キャンセル";
			// 
			// TransmitDuplication
			// 
			this.AcceptButton = this.OverwriteButton;
			this.CancelButton = this.CancelDupButton;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ClientSize = new Size(384, 100);
			this.ControlBox = false;
			this.Controls.Add(this.message);
			this.Controls.Add(this.OverwriteButton);
			this.Controls.Add(this.CancelDupButton);
			this.Name = "TransmitDuplication";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "上書き確認";
			this.ResumeLayout(false);
		}
	}
}
