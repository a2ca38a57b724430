using System;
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
			users.Close();
			return de;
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
			de.Close();
		}

		public static void AddUserToGroup(string username, string groupname)
		{
			DirectoryEntry user = GetUser(username);
			DirectoryEntry group = FindOne("(&(objectClass=group)(cn=" + groupname + "))");
			if(group == null)
				throw new ApplicationException("The group " + groupname + " does not exist.");

			group.Properties["member"].Add(GetDN(user));
			group.CommitChanges();
			group.Close();
			user.Close();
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
			de.Close();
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
			// search the whole domain for the first object that matches; the entry found is opened
			// anew, as closing the domain entry also closes the connection of the results
			DirectoryEntry domain = GetDirectoryObject(GetDomainDN());
			DirectorySearcher search = new DirectorySearcher(domain, filter);
			search.SearchScope = SearchScope.Subtree;
			SearchResult result = search.FindOne();
			search.Dispose();
			domain.Close();
			if(result == null)
				return null;
			return GetDirectoryObject(GetDN(result.GetDirectoryEntry()));
		}

		private static DirectoryEntry GetDirectoryObject(string dn)
		{
			return new DirectoryEntry(ADFullPath + "/" + dn, ADAdminUser, ADAdminPassword);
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
