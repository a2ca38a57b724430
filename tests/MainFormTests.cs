using System;
using System.Collections;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ADHelp;
using Xunit;

namespace ADHelp.Tests
{
	/// <summary>
	/// Clicks the main form's buttons as a person would, against the stand-in domain controller
	/// that stubs/start-dc.sh starts on 127.0.0.1.
	/// </summary>
	public class MainFormTests
	{
		private const string AdminDN = "CN=Administrator,CN=Users,DC=sampledomain,DC=example";
		/// <summary>
		/// The link test deletes this file first, so only a write that follows the click can make
		/// it appear.
		/// </summary>
		private const string BrowserLog = "/tmp/wrapperlite-browser.log";

		// the test's own entries are kept open for the reason DotnetAD gives
		private static ArrayList Opened = new ArrayList();

		[Fact]
		public void MainOpensTheWindowAndCloseEndsIt()
		{
			// the timer runs in the program's own message loop
			bool shown = false;
			// Main blocks inside its message loop, so this timer, created beforehand, is what
			// ticks inside that loop to inspect the form and close it.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// The timer is stopped before the click so that the tick cannot run a second time.
				timer.Stop();
				Form form = Application.OpenForms[0];
				shown = form is MainForm && form.Visible;
				((Button)Find(form, "CmdClose")).PerformClick();
			};
			timer.Start();
			// Main is static and non-public, so it is called through reflection; Invoke returns
			// only when closing the form ends the loop, and the test hangs if the form never
			// closes.
			typeof(MainForm).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			Assert.True(shown);
		}

		[Fact]
		public void CreateAddsADisabledUser()
		{
			string user = NewName();
			using(MainForm form = Open(user))
				Assert.Equal("The user has been created.", Click(form, "CmdCreate"));
			// 514 is 512, a normal account, plus the disabled bit 2.
			Assert.Equal(514, Convert.ToInt32(User(user).Properties["userAccountControl"].Value));
		}

		[Fact]
		public void ExistsTellsWhetherTheUserIsThere()
		{
			using(MainForm form = Open(NewName()))
			{
				Assert.Equal("The user does not exist.", Click(form, "CmdExists"));
				Click(form, "CmdCreate");
				Assert.Equal("The user exists.", Click(form, "CmdExists"));
			}
		}

		[Fact]
		public void EnableClearsTheDisabledBit()
		{
			string user = NewName();
			using(MainForm form = Open(user))
			{
				Click(form, "CmdCreate");
				Assert.Equal("User has been enabled.", Click(form, "CmdEnable"));
			}
			// Enabling clears bit 2: 514 & ~2 = 512.
			Assert.Equal(512, Convert.ToInt32(User(user).Properties["userAccountControl"].Value));
		}

		[Fact]
		public void DisableSetsTheDisabledBitAndKeepsTheOthers()
		{
			string user = NewName();
			using(MainForm form = Open(user))
			{
				Click(form, "CmdCreate");
				// a normal account whose password does not expire
				DirectoryEntry de = User(user);
				// 66048 is 65536 + 512; setting it gives the next step other flags that it must
				// keep.
				de.Properties["userAccountControl"].Value = "66048";
				de.CommitChanges();
				Assert.Equal("User has been disabled.", Click(form, "CmdDisable"));
			}
			// 66048 | 2 = 66050, so only the disabled bit changed.
			Assert.Equal(66050, Convert.ToInt32(User(user).Properties["userAccountControl"].Value));
		}

		[Fact]
		public void SetPasswordLetsTheUserSignIn()
		{
			string user = NewName();
			using(MainForm form = Open(user))
			{
				Click(form, "CmdCreate");
				Assert.Equal("Password has been set.", Click(form, "CmdPassword"));
			}
			// binds as the user with the new password
			string dn = "CN=" + user + ",CN=Users,DC=sampledomain,DC=example";
			// RefreshCache forces a bind, which throws if the new password is refused; this is
			// what makes the test fail.
			Entry(dn, dn, "Secret1").RefreshCache();
		}

		[Fact]
		public void SetGroupMakesTheUserAMember()
		{
			string user = NewName();
			using(MainForm form = Open(user))
			{
				Click(form, "CmdCreate");
				// A successful group change shows no message box, so Click returns null.
				Assert.Null(Click(form, "CmdGroup"));
			}
			DirectoryEntry group = Entry("CN=Domain Users,CN=Users,DC=sampledomain,DC=example", AdminDN, "Password");
			// Member values come back as objects, and the comparison ignores case in the DN.
			Assert.Contains("CN=" + user + ",CN=Users,DC=sampledomain,DC=example", group.Properties["member"].Cast<string>(), StringComparer.OrdinalIgnoreCase);
		}

		[Fact]
		public void DirectoryErrorsAreShown()
		{
			using(MainForm form = Open(NewName()))
			{
				Click(form, "CmdCreate");
				// The second create uses a name that now exists, so it must fail.
				Assert.Equal("Unable to create user.", Click(form, "CmdCreate"));

				Find(form, "TxtUserGroup").Text = "No Such Group";
				Assert.Contains("No Such Group", Click(form, "CmdGroup"));

				// The password is broken last because every later call would fail to bind.
				Find(form, "TxtAdminPassword").Text = "Wrong";
				Assert.Contains("Invalid Credentials", Click(form, "CmdExists"));
			}
		}

		[Theory]
		[InlineData("TxtAdminUser", "CmdCreate", "Must provide an administrative user to connect with.")]
		[InlineData("TxtAdminPassword", "CmdEnable", "Must provide a password for the administrative user.")]
		[InlineData("TxtDomain", "CmdDisable", "Must provide a domain name to connect with.")]
		[InlineData("TxtDomainController", "CmdExists", "Must provide the name of the domain controller.")]
		[InlineData("TxtUsername", "CmdPassword", "Must provide the username of the user to create/modify.")]
		[InlineData("TxtUserPassword", "CmdPassword", "Must provide a password for the user.")]
		[InlineData("TxtUserGroup", "CmdGroup", "Must provide a group for the user.")]
		public void AnEmptyRequiredFieldIsWarnedOf(string field, string button, string warning)
		{
			using(MainForm form = Open(NewName()))
			{
				// Open has filled every other field, so the warning can only be about this one.
				Find(form, field).Text = "";
				Assert.Equal(warning, Click(form, button));
			}
		}

		[Fact]
		public void TheLinkIsVisitedAndOpenedInTheBrowser()
		{
			File.Delete(BrowserLog);
			using(MainForm form = Open(NewName()))
			{
				LinkLabel link = (LinkLabel)Find(form, "lnkWrapper");
				MethodInfo clicked = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic);
				// OnLinkClicked is protected; calling it raises LinkClicked as a real click would.
				clicked.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
				Assert.True(link.Links[0].Visited);
			}
			// the stand-in browser runs on its own
			for(int i = 0; i < 50 && File.Exists(BrowserLog) == false; i++)
				Thread.Sleep(100);
			Assert.Equal("www.wrapperlite.example", File.ReadAllText(BrowserLog).Trim());
		}

		private static string NewName()
		{
			// The "N" format gives 32 hex digits with no hyphens; taking 8 gives names such as
			// user3f2a9c1b.
			return "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		// Shows the main form with the stand-in's connection values and the user typed in.
		private static MainForm Open(string user)
		{
			MainForm form = new MainForm();
			form.Show();
			Find(form, "TxtDomainController").Text = "127.0.0.1";
			Find(form, "TxtAdminUser").Text = AdminDN;
			Find(form, "TxtUsername").Text = user;
			Find(form, "TxtUserPassword").Text = "Secret1";
			Find(form, "TxtUserGroup").Text = "Domain Users";
			return form;
		}

		private static Control Find(Form form, string name)
		{
			// Searching all children also finds controls inside containers; index 0 throws if no
			// control has the name.
			return form.Controls.Find(name, true)[0];
		}

		// Clicks the button and returns the text of the message box that the click shows, closing
		// it; null when it shows none.
		private static string Click(Form form, string button)
		{
			// PerformClick runs the handler synchronously, and a modal message box runs its own
			// loop; the timer ticks inside that loop, and the form with a private msgbox_text
			// field is taken to be the box.
			string text = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach(Form open in Application.OpenForms)
				{
					FieldInfo field = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if(field != null)
					{
						timer.Stop();
						text = (string)field.GetValue(open);
						// Closing the box lets the handler and PerformClick return.
						open.Close();
						break;
					}
				}
			};
			timer.Start();
			((Button)Find(form, button)).PerformClick();
			// Stopping here keeps the timer from closing a box shown by a later click; if no box
			// appeared, text stays null.
			timer.Stop();
			timer.Dispose();
			return text;
		}

		// Reads the user's entry back from the directory.
		private static DirectoryEntry User(string user)
		{
			return Entry("CN=" + user + ",CN=Users,DC=sampledomain,DC=example", AdminDN, "Password");
		}

		private static DirectoryEntry Entry(string dn, string username, string password)
		{
			DirectoryEntry de = new DirectoryEntry("LDAP://127.0.0.1/" + dn, username, password);
			Opened.Add(de);
			return de;
		}
	}
}
