using System;
using System.Drawing;
using System.Windows.Forms;

namespace LJ_Sec
{
	/// <summary>
	/// PostView shows one post: its subject, tags, date and security, then its text
	/// </summary>
	public class PostView : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label lblSubject;
		public System.Windows.Forms.Label lblTags;
		public System.Windows.Forms.Label lblSec;
		public AxSHDocVw.AxWebBrowser WB;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private Config conf = Config.Instance;

		public PostView()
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
			this.lblSubject = new System.Windows.Forms.Label();
			this.lblTags = new System.Windows.Forms.Label();
			this.lblSec = new System.Windows.Forms.Label();
			this.WB = new AxSHDocVw.AxWebBrowser();
			this.SuspendLayout();
			// 
			// lblSubject
			// 
			this.lblSubject.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSubject.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSubject.Location = new System.Drawing.Point(0, 0);
			this.lblSubject.Name = "lblSubject";
			this.lblSubject.Size = new System.Drawing.Size(552, 20);
			this.lblSubject.TabIndex = 0;
			// 
			// lblTags
			// 
			this.lblTags.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblTags.Location = new System.Drawing.Point(0, 20);
			this.lblTags.Name = "lblTags";
			this.lblTags.Size = new System.Drawing.Size(552, 16);
			this.lblTags.TabIndex = 1;
			// 
			// lblSec
			// 
			this.lblSec.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSec.Location = new System.Drawing.Point(0, 36);
			this.lblSec.Name = "lblSec";
			this.lblSec.Size = new System.Drawing.Size(552, 16);
			this.lblSec.TabIndex = 2;
			// 
			// WB
			// 
			this.WB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.WB.Location = new System.Drawing.Point(0, 52);
			this.WB.Name = "WB";
			this.WB.Size = new System.Drawing.Size(552, 321);
			this.WB.TabIndex = 3;
			// 
			// PostView
			// 
			this.ClientSize = new System.Drawing.Size(552, 373);
			this.Controls.Add(this.WB);
			this.Controls.Add(this.lblSec);
			this.Controls.Add(this.lblTags);
			this.Controls.Add(this.lblSubject);
			this.Name = "PostView";
			this.Text = "Preview Post";
			this.Resize += new System.EventHandler(this.PostView_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Fits the labels' heights to their texts; docking stacks them at the top, hidden ones
		/// taking no room, and gives the text the rest.
		/// </summary>
		public void resize()
		{
			foreach (System.Windows.Forms.Label l in new System.Windows.Forms.Label[] {lblSubject, lblTags, lblSec})
			{
				l.Height = TextRenderer.MeasureText(l.Text, l.Font, new Size(ClientSize.Width, 0), TextFormatFlags.WordBreak).Height + 4;
			}
		}

		private void PostView_Resize(object sender, System.EventArgs e)
		{
			resize();
			// The size is kept only once the window is shown, not while it is being set up.
			if (Visible)
			{
				conf.SC.PreviewHeight = Height;
				conf.SC.PreviewWidth = Width;
				conf.WriteScreenSize();
			}
		}
	}
}
