/*
 * A fixed-size dialog that gathers a search string, a replacement and four scope flags, then
 * passes them to the subscriber of FindReplaceEvent when OK is pressed; the dialog itself changes
 * nothing. Enter acts as OK through AcceptButton. Cancel and Escape close it through CancelButton
 * without raising the event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LJ_Sec
{
	/// <summary>
	/// FindReplace asks what to find and what to replace it with, and where
	/// </summary>
	public class FindReplace : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbFind;
		private System.Windows.Forms.TextBox tbReplace;
		/// <summary>
		/// Starts checked while the other three boxes start unchecked, so by default only the
		/// journal text of every post is searched.
		/// </summary>
		private System.Windows.Forms.CheckBox chkInJournal;
		private System.Windows.Forms.CheckBox chkInSubject;
		private System.Windows.Forms.CheckBox chkInTags;
		private System.Windows.Forms.CheckBox chkSelectedOnly;
		private System.Windows.Forms.Button btOK;
		private System.Windows.Forms.Button btCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// raised by OK with what the dialog holds
		/// </summary>
		public event CustomTypes.FindReplaceHandler FindReplaceEvent;

		public FindReplace()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbFind = new System.Windows.Forms.TextBox();
			this.tbReplace = new System.Windows.Forms.TextBox();
			this.chkInJournal = new System.Windows.Forms.CheckBox();
			this.chkInSubject = new System.Windows.Forms.CheckBox();
			this.chkInTags = new System.Windows.Forms.CheckBox();
			this.chkSelectedOnly = new System.Windows.Forms.CheckBox();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Find:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Replace with:";
			// 
			// tbFind
			// 
			this.tbFind.Location = new System.Drawing.Point(88, 8);
			this.tbFind.Name = "tbFind";
			this.tbFind.Size = new System.Drawing.Size(280, 20);
			this.tbFind.TabIndex = 1;
			// 
			// tbReplace
			// 
			this.tbReplace.Location = new System.Drawing.Point(88, 36);
			this.tbReplace.Name = "tbReplace";
			this.tbReplace.Size = new System.Drawing.Size(280, 20);
			this.tbReplace.TabIndex = 3;
			// 
			// chkInJournal
			// 
			this.chkInJournal.Checked = true;
			this.chkInJournal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInJournal.Location = new System.Drawing.Point(8, 64);
			this.chkInJournal.Name = "chkInJournal";
			this.chkInJournal.Size = new System.Drawing.Size(88, 24);
			this.chkInJournal.TabIndex = 4;
			this.chkInJournal.Text = "In journal";
			// 
			// chkInSubject
			// 
			this.chkInSubject.Location = new System.Drawing.Point(96, 64);
			this.chkInSubject.Name = "chkInSubject";
			this.chkInSubject.Size = new System.Drawing.Size(88, 24);
			this.chkInSubject.TabIndex = 5;
			this.chkInSubject.Text = "In subject";
			// 
			// chkInTags
			// 
			this.chkInTags.Location = new System.Drawing.Point(184, 64);
			this.chkInTags.Name = "chkInTags";
			this.chkInTags.Size = new System.Drawing.Size(80, 24);
			this.chkInTags.TabIndex = 6;
			this.chkInTags.Text = "In tags";
			// 
			// chkSelectedOnly
			// 
			this.chkSelectedOnly.Location = new System.Drawing.Point(264, 64);
			this.chkSelectedOnly.Name = "chkSelectedOnly";
			this.chkSelectedOnly.Size = new System.Drawing.Size(104, 24);
			this.chkSelectedOnly.TabIndex = 7;
			this.chkSelectedOnly.Text = "Selected only";
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(8, 96);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(96, 26);
			this.btOK.TabIndex = 8;
			this.btOK.Text = "OK";
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(272, 96);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(96, 26);
			this.btCancel.TabIndex = 9;
			this.btCancel.Text = "Cancel";
			// 
			// FindReplace
			// 
			this.AcceptButton = this.btOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(376, 130);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.chkSelectedOnly);
			this.Controls.Add(this.chkInTags);
			this.Controls.Add(this.chkInSubject);
			this.Controls.Add(this.chkInJournal);
			this.Controls.Add(this.tbReplace);
			this.Controls.Add(this.tbFind);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindReplace";
			this.Text = "Find and replace";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// FindReplaceEvent is invoked directly, so a handler must be attached before OK is
		/// pressed. The view takes find, replace, in journal, in subject, in tags and selected
		/// only, in that order.
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e)
		{
			// Hand the dialog's data to the caller
			FindReplaceEvent(this, new CustomTypes.FindReplaceView(tbFind.Text, tbReplace.Text, chkInJournal.Checked, chkInSubject.Checked, chkInTags.Checked, chkSelectedOnly.Checked));
			// Closing comes after the event, so the handler runs while the dialog still shows its
			// values.
			Close();
		}
	}
}
