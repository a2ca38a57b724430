/*
 * A Windows Forms dialog that collects directory connection details and a target username, then
 * runs one account operation per button: create, existence check, enable, disable, set password or
 * add to group. Each action handler first calls IsValid and stops if any required box is empty. It
 * then copies the four connection boxes into static settings on DotnetAD and makes one DotnetAD
 * call. The result, or any exception text, is shown in a message box. Because those settings are
 * rewritten on every click, edits to the connection boxes apply to the next action.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.DirectoryServices;
using Inclive;

namespace ADHelp
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button CmdClose;
		private System.Windows.Forms.Button CmdCreate;
		private System.Windows.Forms.TextBox TxtUsername;
		private System.Windows.Forms.TextBox TxtDomain;
		private System.Windows.Forms.TextBox TxtDomainController;
		private System.Windows.Forms.TextBox TxtAdminUser;
		/// <summary>
		/// Shown masked with '*' and copied into DotnetAD.ADAdminPassword on every action click.
		/// </summary>
		private System.Windows.Forms.TextBox TxtAdminPassword;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button CmdEnable;
		private System.Windows.Forms.Button CmdDisable;
		private System.Windows.Forms.Button CmdExists;
		private System.Windows.Forms.TextBox TxtUserPassword;
		private System.Windows.Forms.TextBox TxtUserGroup;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button CmdPassword;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button CmdGroup;
		private System.Windows.Forms.Label label8;
		/// <summary>
		/// Gets its clickable region and target only in MainForm_Load, not in InitializeComponent.
		/// </summary>
		private System.Windows.Forms.LinkLabel lnkWrapper;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Every button Click handler, and the Load handler, is attached inside
		/// InitializeComponent, so it must run before the form is shown.
		/// </summary>
		public MainForm()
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
			// The designer container is released only on an explicit dispose; base.Dispose runs in
			// both cases.
			if( disposing )
			{
				if(components != null)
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
			this.CmdClose = new System.Windows.Forms.Button();
			this.CmdCreate = new System.Windows.Forms.Button();
			this.TxtUsername = new System.Windows.Forms.TextBox();
			this.TxtDomain = new System.Windows.Forms.TextBox();
			this.TxtDomainController = new System.Windows.Forms.TextBox();
			this.TxtAdminUser = new System.Windows.Forms.TextBox();
			this.TxtAdminPassword = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.CmdEnable = new System.Windows.Forms.Button();
			this.CmdDisable = new System.Windows.Forms.Button();
			this.CmdExists = new System.Windows.Forms.Button();
			this.TxtUserPassword = new System.Windows.Forms.TextBox();
			this.TxtUserGroup = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.CmdPassword = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.CmdGroup = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.lnkWrapper = new System.Windows.Forms.LinkLabel();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// CmdClose
			// 
			this.CmdClose.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.CmdClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CmdClose.Location = new System.Drawing.Point(232, 356);
			this.CmdClose.Name = "CmdClose";
			this.CmdClose.TabIndex = 0;
			this.CmdClose.Text = "Close";
			this.CmdClose.Click += new System.EventHandler(this.CmdClose_Click);
			// 
			// CmdCreate
			// 
			this.CmdCreate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CmdCreate.Location = new System.Drawing.Point(232, 212);
			this.CmdCreate.Name = "CmdCreate";
			this.CmdCreate.TabIndex = 1;
			this.CmdCreate.Text = "Create";
			this.CmdCreate.Click += new System.EventHandler(this.CmdCreate_Click);
			// 
			// TxtUsername
			// 
			this.TxtUsername.Location = new System.Drawing.Point(88, 212);
			this.TxtUsername.Name = "TxtUsername";
			this.TxtUsername.Size = new System.Drawing.Size(136, 20);
			this.TxtUsername.TabIndex = 2;
			this.TxtUsername.Text = "";
			// 
			// TxtDomain
			// 
			this.TxtDomain.Location = new System.Drawing.Point(156, 28);
			this.TxtDomain.Name = "TxtDomain";
			this.TxtDomain.Size = new System.Drawing.Size(128, 20);
			this.TxtDomain.TabIndex = 3;
			this.TxtDomain.Text = "sampledomain.example";
			// 
			// TxtDomainController
			// 
			this.TxtDomainController.Location = new System.Drawing.Point(156, 56);
			this.TxtDomainController.Name = "TxtDomainController";
			this.TxtDomainController.Size = new System.Drawing.Size(128, 20);
			this.TxtDomainController.TabIndex = 4;
			this.TxtDomainController.Text = "192.168.0.3";
			// 
			// TxtAdminUser
			// 
			this.TxtAdminUser.Location = new System.Drawing.Point(156, 84);
			this.TxtAdminUser.Name = "TxtAdminUser";
			this.TxtAdminUser.Size = new System.Drawing.Size(128, 20);
			this.TxtAdminUser.TabIndex = 5;
			this.TxtAdminUser.Text = "Administrator";
			// 
			// TxtAdminPassword
			// 
			this.TxtAdminPassword.Location = new System.Drawing.Point(156, 112);
			this.TxtAdminPassword.Name = "TxtAdminPassword";
			this.TxtAdminPassword.PasswordChar = '*';
			this.TxtAdminPassword.Size = new System.Drawing.Size(128, 20);
			this.TxtAdminPassword.TabIndex = 6;
			this.TxtAdminPassword.Text = "Password";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 28);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "Domain Name:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(148, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "Domain Computer Name/IP:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(12, 84);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(136, 16);
			this.label3.TabIndex = 9;
			this.label3.Text = "Administrator Username:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 112);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(136, 16);
			this.label4.TabIndex = 10;
			this.label4.Text = "Administrator Password:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.TxtAdminUser);
			this.groupBox1.Controls.Add(this.TxtDomainController);
			this.groupBox1.Controls.Add(this.TxtDomain);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.TxtAdminPassword);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(12, 64);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 144);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Connection Information";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(24, 216);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 12;
			this.label5.Text = "Username:";
			// 
			// CmdEnable
			// 
			this.CmdEnable.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CmdEnable.Location = new System.Drawing.Point(232, 268);
			this.CmdEnable.Name = "CmdEnable";
			this.CmdEnable.TabIndex = 13;
			this.CmdEnable.Text = "Enable";
			this.CmdEnable.Click += new System.EventHandler(this.CmdEnable_Click);
			// 
			// CmdDisable
			// 
			this.CmdDisable.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CmdDisable.Location = new System.Drawing.Point(232, 296);
			this.CmdDisable.Name = "CmdDisable";
			this.CmdDisable.TabIndex = 16;
			this.CmdDisable.Text = "Disable";
			this.CmdDisable.Click += new System.EventHandler(this.CmdDisable_Click);
			// 
			// CmdExists
			// 
			this.CmdExists.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CmdExists.Location = new System.Drawing.Point(232, 240);
			this.CmdExists.Name = "CmdExists";
			this.CmdExists.TabIndex = 17;
			this.CmdExists.Text = "Exists";
			this.CmdExists.Click += new System.EventHandler(this.CmdExists_Click);
			// 
			// TxtUserPassword
			// 
			this.TxtUserPassword.Location = new System.Drawing.Point(88, 236);
			this.TxtUserPassword.Name = "TxtUserPassword";
			this.TxtUserPassword.PasswordChar = '*';
			this.TxtUserPassword.Size = new System.Drawing.Size(136, 20);
			this.TxtUserPassword.TabIndex = 18;
			this.TxtUserPassword.Text = "";
			// 
			// TxtUserGroup
			// 
			this.TxtUserGroup.Location = new System.Drawing.Point(88, 288);
			this.TxtUserGroup.Name = "TxtUserGroup";
			this.TxtUserGroup.Size = new System.Drawing.Size(136, 20);
			this.TxtUserGroup.TabIndex = 19;
			this.TxtUserGroup.Text = "";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(24, 240);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 16);
			this.label6.TabIndex = 20;
			this.label6.Text = "Password:";
			// 
			// CmdPassword
			// 
			this.CmdPassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CmdPassword.Location = new System.Drawing.Point(148, 260);
			this.CmdPassword.Name = "CmdPassword";
			this.CmdPassword.TabIndex = 21;
			this.CmdPassword.Text = "Set Password";
			this.CmdPassword.Click += new System.EventHandler(this.CmdPassword_Click);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(16, 292);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(72, 16);
			this.label7.TabIndex = 22;
			this.label7.Text = "Group Name:";
			// 
			// CmdGroup
			// 
			this.CmdGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CmdGroup.Location = new System.Drawing.Point(148, 312);
			this.CmdGroup.Name = "CmdGroup";
			this.CmdGroup.TabIndex = 23;
			this.CmdGroup.Text = "Set Group";
			this.CmdGroup.Click += new System.EventHandler(this.CmdGroup_Click);
			// 
			// label8
			// 
			this.label8.BackColor = System.Drawing.Color.Transparent;
			this.label8.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.ForeColor = System.Drawing.Color.SaddleBrown;
			this.label8.Location = new System.Drawing.Point(16, 8);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(284, 24);
			this.label8.TabIndex = 24;
			this.label8.Text = ".NET Active Directory Wrapper Lite";
			this.label8.Click += new System.EventHandler(this.label8_Click);
			// 
			// lnkWrapper
			// 
			this.lnkWrapper.Location = new System.Drawing.Point(16, 36);
			this.lnkWrapper.Name = "lnkWrapper";
			this.lnkWrapper.Size = new System.Drawing.Size(168, 20);
			this.lnkWrapper.TabIndex = 25;
			this.lnkWrapper.TabStop = true;
			this.lnkWrapper.Text = "www.wrapperlite.example";
			this.lnkWrapper.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWrapper_LinkClicked);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(322, 392);
			this.Controls.Add(this.lnkWrapper);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.CmdGroup);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.CmdPassword);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.TxtUserGroup);
			this.Controls.Add(this.TxtUserPassword);
			this.Controls.Add(this.CmdExists);
			this.Controls.Add(this.CmdDisable);
			this.Controls.Add(this.CmdEnable);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.TxtUsername);
			this.Controls.Add(this.CmdCreate);
			this.Controls.Add(this.CmdClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "MainForm";
			this.Text = ".NET Active Directory Wrapper Lite";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Visual styles are enabled before the form and its controls are created, so the
			// FlatStyle.System buttons pick them up.
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}

		private void CmdClose_Click(object sender, System.EventArgs e)
		{
			// close the main form
			Close();
		}

		private void CmdCreate_Click(object sender, System.EventArgs e)
		{
			// create the user from the main form

			if(IsValid() == false)
				return;

			// get the user information
			try
			{
				DotnetAD.ADAdminUser = TxtAdminUser.Text;
				DotnetAD.ADAdminPassword = TxtAdminPassword.Text;
				DotnetAD.ADFullPath = "LDAP://" + TxtDomainController.Text;
				DotnetAD.ADServer = TxtDomain.Text;

				// A null entry is reported as a failure; a non-null entry is closed and disposed
				// here because nothing else on the form keeps it.
				DirectoryEntry de = DotnetAD.CreateNewUser(TxtUsername.Text);
				if(de != null)
				{
					// notify the user
					MessageBox.Show(this, "The user has been created.", "Create User");
					de.Close();
					de.Dispose();
				}
				else
					MessageBox.Show(this, "Unable to create user.", "Create User");
			}
			catch(Exception ex)
			{
				// display error to the user
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Checks the five shared boxes in a fixed order and shows a warning only for the first
		/// empty one. Since the test is Length &lt;= 0, only an empty string fails, and a value of
		/// spaces passes. The per-action boxes are checked by their own handlers.
		/// </summary>
		private bool IsValid()
		{
			// verify admin user not empty
			if(TxtAdminUser.Text.Length <= 0)
			{
				MessageBox.Show(this, "Must provide an administrative user to connect with.", "Required Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// verify admin password not empty
			if(TxtAdminPassword.Text.Length <= 0)
			{
				MessageBox.Show(this, "Must provide a password for the administrative user.", "Required Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// verify domain not empty
			if (TxtDomain.Text.Length <= 0)
			{
				MessageBox.Show(this, "Must provide a domain name to connect with.", "Required Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// verify domain controller not empty
			if (TxtDomainController.Text.Length <= 0)
			{
				MessageBox.Show(this, "Must provide the name of the domain controller.", "Required Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			// verify username not empty
			if (TxtUsername.Text.Length <= 0)
			{
				MessageBox.Show(this, "Must provide the username of the user to create/modify.", "Required Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			return true;
		}

		private void CmdEnable_Click(object sender, System.EventArgs e)
		{
			if(IsValid() == false)
				return;

			// enable the user's account
			try
			{
				DotnetAD.ADAdminUser = TxtAdminUser.Text;
				DotnetAD.ADAdminPassword = TxtAdminPassword.Text;
				DotnetAD.ADFullPath = "LDAP://" + TxtDomainController.Text;
				DotnetAD.ADServer = TxtDomain.Text;

				// The call returns nothing that is inspected, so the success message appears
				// whenever no exception is thrown.
				DotnetAD.EnableUserAccount(TxtUsername.Text);
				MessageBox.Show(this, "User has been enabled.", "Enable User");
			}
			catch(Exception ex)
			{
				// display error to the user
				MessageBox.Show(ex.ToString());
			}
		}

		private void CmdDisable_Click(object sender, System.EventArgs e)
		{
			if(IsValid() == false)
				return;

			// disable the user's account
			try
			{
				DotnetAD.ADAdminUser = TxtAdminUser.Text;
				DotnetAD.ADAdminPassword = TxtAdminPassword.Text;
				DotnetAD.ADFullPath = "LDAP://" + TxtDomainController.Text;
				DotnetAD.ADServer = TxtDomain.Text;

				DotnetAD.DisableUserAccount(TxtUsername.Text);
				MessageBox.Show(this, "User has been disabled.", "Disable User");
			}
			catch(Exception ex)
			{
				// display error to the user
				MessageBox.Show(ex.ToString());
			}
		}

		private void CmdExists_Click(object sender, System.EventArgs e)
		{
			if(IsValid() == false)
				return;

			// Unlike the other actions, any exception here is shown without an owner window.
			try
			{
				DotnetAD.ADAdminUser = TxtAdminUser.Text;
				DotnetAD.ADAdminPassword = TxtAdminPassword.Text;
				DotnetAD.ADFullPath = "LDAP://" + TxtDomainController.Text;
				DotnetAD.ADServer = TxtDomain.Text;

				// Both the true and false outcomes are reported, and only an exception skips them.
				if(DotnetAD.UserExists(TxtUsername.Text) == true)
					MessageBox.Show(this, "The user exists.", "User Exists");
				else
					MessageBox.Show(this, "The user does not exist.", "User Exists");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		private void CmdPassword_Click(object sender, System.EventArgs e)
		{
			if(IsValid() == false)
				return;

			// This check runs after IsValid, so warnings about the shared boxes always come before
			// this one.
			if(TxtUserPassword.Text.Length <= 0)
			{
				MessageBox.Show(this, "Must provide a password for the user.", "Required Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			try
			{
				DotnetAD.ADAdminUser = TxtAdminUser.Text;
				DotnetAD.ADAdminPassword = TxtAdminPassword.Text;
				DotnetAD.ADFullPath = "LDAP://" + TxtDomainController.Text;
				DotnetAD.ADServer = TxtDomain.Text;

				DotnetAD.SetUserPassword(TxtUsername.Text, TxtUserPassword.Text);
				MessageBox.Show(this, "Password has been set.", "Set Password");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		private void CmdGroup_Click(object sender, System.EventArgs e)
		{
			if(IsValid() == false)
				return;

			// As with the password, the group box is checked only after the shared fields pass.
			if(TxtUserGroup.Text.Length <= 0)
			{
				MessageBox.Show(this, "Must provide a group for the user.", "Required Field", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			try
			{
				DotnetAD.ADAdminUser = TxtAdminUser.Text;
				DotnetAD.ADAdminPassword = TxtAdminPassword.Text;
				DotnetAD.ADFullPath = "LDAP://" + TxtDomainController.Text;
				DotnetAD.ADServer = TxtDomain.Text;
				DotnetAD.AddUserToGroup(TxtUsername.Text, TxtUserGroup.Text);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		private void label8_Click(object sender, System.EventArgs e)
		{
		
		}

		private void lnkWrapper_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Finds the clicked link by its index in the Links collection and marks it visited,
			// which redraws it in the visited colour.
			lnkWrapper.Links[lnkWrapper.Links.IndexOf(e.Link)].Visited = true;

			// LinkData is the value stored by MainForm_Load. It is converted to a string and
			// passed to Process.Start, which opens it through the shell.
			Process.Start(e.Link.LinkData.ToString());
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Adds a link covering the whole label text, from 0 for Text.Length characters. Its
			// target is stored as LinkData, which lnkWrapper_LinkClicked reads back.
			lnkWrapper.Links.Add(0, lnkWrapper.Text.Length, "www.wrapperlite.example");
		}
	}
}
