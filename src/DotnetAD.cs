using System;
using System.Collections;
using System.DirectoryServices;

namespace Inclive
{
	/// <summary>
	/// Manages the user accounts of an Active Directory domain over LDAP. The connection settings
	/// are static and every call binds with them anew.
	/// </summary>
	public class DotnetAD
	{
		public static string ADAdminUser;
		public static string ADAdminPassword;
		public static string ADFullPath;
		public static string ADServer;

		// userAccountControl of a normal account that is disabled, and its disabled bit
		private const int NormalDisabledAccount = 514;
		private const int AccountDisable = 2;

		// Under Mono, closing a connection races with its reader thread and can throw or end the
		// program, and so does the finalizer that closes it; every entry and search is therefore
		// kept here, and their connections end with the program.
		private static ArrayList Opened = new ArrayList();

		public static DirectoryEntry CreateNewUser(string username)
		{
			// an account that is already there is left alone
			if(UserExists(username) == true)
				return null;

			// the new user starts disabled, as it has no password yet
			DirectoryEntry users = GetDirectoryObject("CN=Users," + GetDomainDN());
			DirectoryEntry de = users.Children.Add("CN=" + username, "user");
			de.Properties["objectClass"].Value = "user";
			de.Properties["sAMAccountName"].Value = username;
			de.Properties["userAccountControl"].Value = NormalDisabledAccount.ToString();
			de.CommitChanges();
			// the caller closes the entry it gets, so it gets one that has not connected yet
			return GetDirectoryObject(GetDN(de));
		}

		public static bool UserExists(string username)
		{
			return FindUser(username) != null;
		}

		public static void EnableUserAccount(string username)
		{
			SetAccountDisabled(username, false);
		}

		public static void DisableUserAccount(string username)
		{
			SetAccountDisabled(username, true);
		}

		public static void SetUserPassword(string username, string password)
		{
			DirectoryEntry de = GetUser(username);
			de.Properties["userPassword"].Value = password;
			de.CommitChanges();
		}

		public static void AddUserToGroup(string username, string groupname)
		{
			DirectoryEntry user = GetUser(username);
			DirectoryEntry group = FindOne("(&(objectClass=group)(cn=" + groupname + "))");
			if(group == null)
				throw new ApplicationException("The group " + groupname + " does not exist.");

			group.Properties["member"].Add(GetDN(user));
			group.CommitChanges();
		}

		private static void SetAccountDisabled(string username, bool disabled)
		{
			// only the disabled bit changes, the other flags of the account stay
			DirectoryEntry de = GetUser(username);
			int flags = Convert.ToInt32(de.Properties["userAccountControl"].Value);
			if(disabled == true)
				flags = flags | AccountDisable;
			else
				flags = flags & ~AccountDisable;
			de.Properties["userAccountControl"].Value = flags.ToString();
			de.CommitChanges();
		}

		private static DirectoryEntry GetUser(string username)
		{
			DirectoryEntry de = FindUser(username);
			if(de == null)
				throw new ApplicationException("The user " + username + " does not exist.");
			return de;
		}

		private static DirectoryEntry FindUser(string username)
		{
			return FindOne("(&(objectClass=user)(sAMAccountName=" + username + "))");
		}

		private static DirectoryEntry FindOne(string filter)
		{
			// search the whole domain for the first object that matches
			DirectorySearcher search = new DirectorySearcher(GetDirectoryObject(GetDomainDN()), filter);
			search.SearchScope = SearchScope.Subtree;
			Opened.Add(search);
			SearchResult result = search.FindOne();
			if(result == null)
				return null;
			return result.GetDirectoryEntry();
		}

		private static DirectoryEntry GetDirectoryObject(string dn)
		{
			DirectoryEntry de = new DirectoryEntry(ADFullPath + "/" + dn, ADAdminUser, ADAdminPassword);
			Opened.Add(de);
			return de;
		}

		private static string GetDomainDN()
		{
			// sampledomain.example gives DC=sampledomain,DC=example
			return "DC=" + ADServer.Replace(".", ",DC=");
		}

		private static string GetDN(DirectoryEntry de)
		{
			// the DN is the part of the path after LDAP://host:port/
			return de.Path.Substring(de.Path.IndexOf('/', "LDAP://".Length) + 1);
		}
	}
}
