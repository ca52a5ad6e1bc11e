using System;
using System.Windows.Forms;

namespace RENBEMEX.OMS.Common
{
	/// <summary>
	/// Modal dialog that shows an error and asks whether a process dump is to be written:
	/// OK writes the dump, Cancel does not.
	/// </summary>
	public class frmDumpError : System.Windows.Forms.Form
	{
		#region Controls
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.TextBox textError;
		#endregion
		private System.ComponentModel.Container components = null;

		#region Constructor
		public frmDumpError()
		{
			InitializeComponent();
		}
		#endregion

		public void SetErrorstring(string error)
		{
			textError.Text = error;
		}

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region InitializeComponent - draw the form
		private void InitializeComponent() {

			this.labelMessage = new System.Windows.Forms.Label();
			this.textError = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//labelMessage
			this.labelMessage.Location = new System.Drawing.Point(13, 12);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(336, 20);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "An error occurred. Write a dump file of the process?";

			//textError
			this.textError.Location = new System.Drawing.Point(13, 36);
			this.textError.Multiline = true;
			this.textError.Name = "textError";
			this.textError.ReadOnly = true;
			this.textError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textError.Size = new System.Drawing.Size(336, 160);
			this.textError.TabIndex = 1;
			this.textError.Text = "";

			//buttonOK
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(206, 204);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(62, 24);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";

			//buttonCancel
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(287, 204);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(62, 24);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";

			//frmDumpError
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 238);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.labelMessage,
																		  this.textError,
																		  this.buttonOK,
																		  this.buttonCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmDumpError";
			this.Text = "Error";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
