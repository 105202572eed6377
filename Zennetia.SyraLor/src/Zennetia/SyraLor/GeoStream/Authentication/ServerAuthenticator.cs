/*
 * Runs a static, two-step login and validates later requests by token. GetLoginToken registers a
 * pending request in a login history under a numeric id. Login checks the client's credentials
 * against that request and returns an encrypted Guid that carries the user id, allowed IP range
 * and expiry. Validate decrypts such a Guid, checks its expiry and IP, and resolves the user
 * through userLookup and Users; with no Guid, a friends list of IP ranges may grant a user
 * instead. ReloadUsers rebuilds the tables from the source's files, falling back to backup files,
 * and AddUser, RemoveUser and ChangePassword edit the XML auth file and then reload.
 */
using System;
using System.Web;
using System.Xml;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.GeoStream.Server.Config;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Authentication;
using Zennetia.SyraLor.Diagnostics;
using System.Configuration;
using System.Collections.Generic;
using System.Security.Cryptography;
using NativeInterop;

namespace Zennetia.SyraLor.GeoStream.Authentication
{
	public class ServerAuthenticator : Authenticator
	{
		const string kLoginRequestsHistoryPluginKey = "LoginRequestsHistoryPlugin";
		const string kLoginRequestsHistoryRegionKey = "LoginRequestsHistoryRegion";
		const string kLoginRequestsHistoryDomainKey = "LoginRequestsHistoryDomain";
		const string kNoServerKey = "00000000-0000-0000-0000-000000000000";

		/// <summary>
		/// Serializes GetLoginToken and the three file-editing methods; the Validate path does not
		/// take it.
		/// </summary>
		static readonly object locker = new object();
		[Unobfuscated]
		internal static Dictionary<string, AuthenticatedUser> Users;
		/// <summary>
		/// Maps a numeric user id to its name, so the id inside a decrypted token can find its
		/// entry in Users.
		/// </summary>
		static Dictionary<ulong, string> userLookup = new Dictionary<ulong, string>();
		/// <summary>
		/// IP ranges that map to a user without any token; ValidateCookie checks them in file
		/// order.
		/// </summary>
		static List<FriendEntry> friends = new List<FriendEntry>();
		static AuthTokenCodec ServerKeyEncryption;
		static TimeSpan maxExpiryLength;
		/// <summary>
		/// Holds pending login requests between GetLoginToken and Login, either in this process or
		/// in a plugin-backed store.
		/// </summary>
		static IResourceTable history;
		static IAuthenticationSource source;

		/// <summary>
		/// Order matters: source and history must exist before ReloadUsers, because ReloadUsers
		/// reads AuthenticationSource and a successful reload calls history.Reset through
		/// ClearData.
		/// </summary>
		static ServerAuthenticator()
		{
			Users = new Dictionary<string, AuthenticatedUser>();

			var src = new GeoStreamAuthenticationSource();

			source = src;
			string key = ConfigurationManager.AppSettings["ServerKey"] ?? kNoServerKey;
			ServerKeyEncryption = new AuthTokenCodec(key);
			TimeSpan ms = TimeSpan.FromDays(365);
			// MaxSessionLength is read only when an auth file is configured and uses TimeSpan
			// format, e.g. "30.00:00:00" for 30 days; a value that fails to parse throws from the
			// static constructor and leaves the type unusable.
			if (AuthenticationSource.AuthFile != null && ConfigurationManager.AppSettings["MaxSessionLength"] != null)
				ms = TimeSpan.Parse(ConfigurationManager.AppSettings["MaxSessionLength"]);
			maxExpiryLength = ms;

			var attributeStore = AttributeStore();
			if (attributeStore != null)
			{
				GeoStreamSettings.GeoStreamLog.Info("LoginRequestsHistory plugin found; using DistributedLoginRequestHistory.");
				history = new DistributedLoginRequestHistory(attributeStore);
			}
			else
			{
				history = new LocalLoginRequestHistory();
			}
			ConfigFileReloader.Instance.AddConfigSource(src);
			if (AuthenticationSource.AuthFile != null)
				ReloadUsers();
		}

		public static IAuthenticationSource AuthenticationSource
		{
			get { return source; }
			// Assigning a new source reloads at once; if the reload fails, the previous user
			// tables stay in place.
			set { source = value; ReloadUsers(); }
		}

		internal static IResourceTable LoginHistory
		{
			get { return history; }
			set { history = value; }
		}

		/// <summary>
		/// Returns null when the plugin setting is empty or when TryLoadPlugin never invokes the
		/// callback; a setting of "HistoryStore" resolves to "{BinDirectory}/HistoryStore.dll".
		/// </summary>
		static IAttributeStore AttributeStore()
		{
			IAttributeStore store = null;
			string plugin = ConfigurationManager.AppSettings[kLoginRequestsHistoryPluginKey];
			if (!string.IsNullOrEmpty(plugin))
			{
				string path = string.Format("{0}/{1}.dll", GeoStreamSettings.BinDirectory, plugin);
				object[] args = new object[] { GeoStreamSettings.GeoStreamLog, kLoginRequestsHistoryRegionKey, kLoginRequestsHistoryDomainKey };
				GeoStreamSettings.TryLoadPlugin<IAttributeStore>(path, loaded => store = loaded, args);
			}
			return store;
		}

		/// <summary>
		/// Generates an LoginToken which is used to request credentials.
		/// </summary>
		/// <param name="username">The username that will the request user id and password.</param>
		/// <param name="ipAddress">The IP address that is only allowed to login using these credentials.</param>
		/// <param name="mask">The netmask of allowed IP's</param>
		/// <param name="expiry">The absolute maximum time the login can be used.</param>
		/// <returns>A LoginToken object which needs to be sent to the clients.</returns>
		public static LoginToken GetLoginToken(string username, string ipAddress, uint mask, DateTime expiry, out int authVersion)
		{
			// Holding the lock keeps NextId and Register paired, so two callers cannot register
			// under the same id.
			lock(locker)
			{
				uint last = history.NextId();
				var token = new LoginToken(last);
				// An unknown user makes GetRequestUser throw before anything is registered, and a
				// malformed address throws from IPAddress.Parse.
				var entry = new LoginRequest(username, token.Randomness, GetRequestUser(username, IPAddress.Parse(ipAddress), mask, expiry));
				// A GeoStreamServerBusyException from Register is ignored, and the token is
				// returned regardless.
				try
				{
					history.Register(last, entry);
				}
				catch (GeoStreamServerBusyException)
				{}
				// The caller passes this value back as the version argument of Login, where
				// GetCryptoFunction uses it to pick the hash.
				authVersion = 2;
				return token;
			}
		}

		/// <summary>
		/// The history finds the request by id and checks the supplied credentials through the
		/// crypto callback. The record's timestamp is the expiry and its range mask goes out as
		/// iprange; only an unexpired record gets encrypted into a token.
		/// </summary>
		public static Guid Login(int loginId, string suppliedCredentials, int version, out DateTime expiry, out uint iprange)
		{
			var crypto = GetCryptoFunction(version);
			ActivityRecord entry = history.Lookup((uint)loginId, suppliedCredentials, crypto);
			expiry = entry.Timestamp;
			if (DateTime.UtcNow > entry.Timestamp)
				throw new AuthenticationTokenExpiredException();
			iprange = entry.Kind.Mask;
			return ServerKeyEncryption.EncryptToken(entry);
		}

		/// <summary>
		/// The delegate creates a fresh hash algorithm for the given version on every call and
		/// disposes it after computing the credentials.
		/// </summary>
		static LoginHandler GetCryptoFunction(int version)
		{
			return (username, password, randomness) =>
			{
				using (HashAlgorithm hash = CreateHashAlgorithm(version))
					return GenerateLoginCredentials(username, password, randomness, hash);
			};
		}

		/// <summary>
		/// Clamps the expiry. With a 365-day maximum, a request for 400 days gets now plus 365
		/// days. A request expiring 10 seconds from now, or DateTime.MinValue, also gets the full
		/// 365 days, because anything under one minute ahead is replaced by the maximum.
		/// </summary>
		static ActivityRecord GetRequestUser(string username, IPAddress ip, uint mask, DateTime expiry)
		{
			AuthenticatedUser user;
			if (username == null || !Users.TryGetValue(username, out user))
				throw new NoSuchUserException(username);
			if (expiry > (DateTime.UtcNow + maxExpiryLength))
				expiry = DateTime.UtcNow + maxExpiryLength;
			if (expiry == DateTime.MinValue || expiry < DateTime.UtcNow.AddMinutes(1))
				expiry = DateTime.UtcNow + maxExpiryLength;
			IPRange origin = new IPRange(ip, mask);

			return new ActivityRecord(user.UserID, origin, expiry);
		}

		internal static AuthenticatedUser ValidateRequest(HttpRequest request)
		{
			// The HttpRequest indexer searches query string, form, cookies and server variables;
			// the short name "a" wins over "auth_geostream".
			var authHeader = request["a"] ?? request["auth_geostream"];
			return ValidateToken(authHeader, request.UserHostAddress);
		}

		internal static AuthenticatedUser ValidateToken(string auth, string ipAddress)
		{
			// A missing or malformed token stays Guid.Empty, which routes Validate to the friends
			// check instead of raising a format error.
			Guid token = Guid.Empty;
			if (!string.IsNullOrEmpty(auth))
			{
				try
				{ token = new Guid(auth); }
				catch (FormatException)
				{}
			}
			return Validate(token, ipAddress);
		}

		public static AuthenticatedUser Validate(Guid authToken, string ipAddress)
		{
			// An address that cannot be parsed throws FormatException before any token check.
			IPAddress ip = IPAddress.Parse(ipAddress);
			if (authToken != Guid.Empty)
			{
				var entry = Decrypt(authToken, ip);
				return Validate(entry);
			}
			else
			{
				return ValidateCookie(ip);
			}
		}

		/// <summary>
		/// Checks expiry before IP, so an expired token from a foreign address reports expiry
		/// rather than the IP.
		/// </summary>
		static ActivityRecord Decrypt(Guid authToken, IPAddress ip)
		{
			ActivityRecord entry = ServerKeyEncryption.DecryptToken(authToken);

			if (DateTime.UtcNow > entry.Timestamp)
				throw new AuthenticationTokenExpiredException();
			if (!entry.Kind.Contains(ip))
				throw new UnauthorizedIpException(ip);
			return entry;
		}

		/// <summary>
		/// Resolves in two steps, id to name and then name to user, so a user removed by a reload
		/// invalidates tokens already issued.
		/// </summary>
		static AuthenticatedUser Validate(ActivityRecord entry)
		{
			string user;
			if (!userLookup.TryGetValue(entry.Id, out user))
				throw new NoSuchUserIdException(entry.Id);
			AuthenticatedUser result;
			if (!Users.TryGetValue(user, out result))
				throw new NoSuchUserException(user);
			return result;
		}

		static AuthenticatedUser ValidateCookie(IPAddress ip)
		{
			foreach (var friendly in friends)
			{
				if (IPAddress.IsLoopback(friendly.Origin.Address) && IPAddress.IsLoopback(ip))
					return friendly.User;
				if (friendly.Origin.Contains(ip))
				{
					return friendly.User;
				}
			}

			throw new AuthenticationRequiredException();
		}

		/// <summary>
		/// The ".xml" check is case-sensitive, so an auth file ending in ".XML" is rejected. The
		/// duplicate name and id checks run against the current tables before the lock is taken.
		/// </summary>
		internal static void AddUser(string name, string password, ulong id)
		{
			if (!File.Exists(AuthenticationSource.AuthFile))
				throw new Exception("No user file found.");
			if (Path.GetExtension(AuthenticationSource.AuthFile).CompareTo(".xml") != 0)
				throw new Exception("User file is not xml.");
			if (Users.ContainsKey(name))
				throw new Exception("Already a user with that name.");
			foreach (var user in Users)
				if (user.Value.UserID == id)
					throw new Exception("UserID is already in use.");
			lock (locker)
			{
				try
				{
					// The file is edited first and then reloaded, so the new user can log in once
					// this returns; any failure is logged and rethrown wrapped.
					AuthenticationChange(document => UpdateAuthenticationDocument(document, name, password, id));
					ReloadUsers();
				}
				catch (Exception e)
				{
					GeoStreamSettings.GeoStreamLog.LogException(e, "Adding user {0} with Id {1} failed", name, id);
					throw new Exception("Could not add user " + name, e);
				}
			}
		}
		
		static void RestoreAuthFile()
		{
			try { File.Copy(BackupFilePath, AuthenticationSource.AuthFile, true); }
			catch (Exception e)
			{ throw new Exception("Failed to restore authentication file from backup", e); }
		}

		static void BackupAuthFile()
		{
			try { File.Copy(AuthenticationSource.AuthFile, BackupFilePath, true); }
			catch (Exception e)
			{ throw new Exception("Could not backup authentication file", e); }
		}

		/// <summary>
		/// A single backup slot next to the auth file, overwritten by every edit.
		/// </summary>
		static string BackupFilePath { get { return AuthenticationSource.AuthFile + ".backup"; } }

		/// <summary>
		/// Appends a user element with an id attribute and name and password children under the
		/// root users element; TryReloadUsers reads the password text as the user's hash.
		/// </summary>
		static void UpdateAuthenticationDocument(XmlDocument document, string username, string password, ulong id)
		{
			var root = document.SelectSingleNode("users");
			var newUser = document.CreateElement("user");
			var userId = document.CreateAttribute("id");
			var userName = document.CreateElement("name");
			var userPassword = document.CreateElement("password");
			newUser.Attributes.Append(userId);
			userId.Value = id.ToString();
			userName.InnerText = username;
			userPassword.InnerText = password;
			newUser.AppendChild(userName);
			newUser.AppendChild(userPassword);
			root.AppendChild(newUser);
		}

		internal static void RemoveUser(ulong userId)
		{
			if (!File.Exists(AuthenticationSource.AuthFile))
				throw new Exception("No user file found.");
			if (Path.GetExtension(AuthenticationSource.AuthFile).CompareTo(".xml") != 0)
				throw new Exception("User file is not xml.");
			lock (locker)
			{
				try
				{
					AuthenticationChange(document =>
					{
						XmlNode root = null;
						// Matches the user element by its id attribute; when none matches, the
						// exception is caught below, logged and rethrown wrapped.
						root = document.SelectSingleNode("users/user[@id='" + userId + "']");
						if (root == null) throw new Exception("No such user found.");
						root.ParentNode.RemoveChild(root);
					});
					ReloadUsers();
				}
				catch (Exception e)
				{
					GeoStreamSettings.GeoStreamLog.LogException(e, "Removing user with Id {0} failed", userId);
					throw new Exception("Could not remove user with Id " + userId, e);
				}
			}
		}

		internal static void ChangePassword(ulong userId, string newPassword)
		{
			if (!File.Exists(AuthenticationSource.AuthFile))
				throw new Exception("No user file found.");
			if (Path.GetExtension(AuthenticationSource.AuthFile).CompareTo(".xml") != 0)
				throw new Exception("User file is not xml.");
			lock (locker)
			{
				try
				{
					AuthenticationChange((document) =>
					{
						XmlNode root = null;
						root = document.SelectSingleNode("users/user[@id='" + userId + "']");
						if (root == null) throw new Exception("No such user found.");
						// Only the text of the password element changes; the name and id stay as
						// they were.
						XmlNode user = root.SelectSingleNode("password");
						user.InnerText = newPassword;
					});
					ReloadUsers();
				}
				catch (Exception e)
				{
					GeoStreamSettings.GeoStreamLog.LogException(e, "Changing password for user with Id {0} failed", userId);
					throw new Exception("Could not change password for user with Id " + userId, e);
				}
			}
		}

		/// <summary>
		/// Backs up the file, loads it, lets the modifier change it and saves it; any failure
		/// restores the backup and rethrows. If the backup itself fails, the file is never touched.
		/// </summary>
		static void AuthenticationChange(Action<XmlDocument> modifier)
		{
			// Write a backup first.
			BackupAuthFile();
			try
			{
				var document = new XmlDocument();
				// A null resolver stops the document from fetching external entities or DTDs while
				// loading.
				document.XmlResolver = null;
				document.Load(AuthenticationSource.AuthFile);
				modifier(document);
				document.Save(AuthenticationSource.AuthFile);
			}
			catch
			{
				RestoreAuthFile();
				throw;
			}
		}

		/// <summary>
		/// Resetting the history drops every pending login request, so a token from GetLoginToken
		/// issued before a successful reload cannot be used with Login afterwards.
		/// </summary>
		static void ClearData()
		{
			Users.Clear();
			friends.Clear();
			userLookup.Clear();
			history.Reset();
		}

		/// <summary>
		/// Tries the primary file set, then the backup set, and tells the source which one loaded.
		/// </summary>
		public static ReloadResult ReloadUsers()
		{
			if (TryReloadUsers(AuthenticationSource.AuthFile, AuthenticationSource.UserInfoFile, AuthenticationSource.FriendsFile))
			{
				AuthenticationSource.DidReloadPrimary();
				return ReloadResult.ReloadedPrimary;
			}
			else if (TryReloadUsers(AuthenticationSource.BackupAuthFile, AuthenticationSource.BackupUserInfoFile, AuthenticationSource.BackupFriendsFile))
			{
				AuthenticationSource.DidReloadBackup();
				return ReloadResult.ReloadedBackup;
			}
			else
			{
				Log.Error("Could not find any authorization config files, or files could not be processed.");
				return ReloadResult.Failure;
			}
		}

		/// <summary>
		/// Builds into fresh local collections and swaps them into the statics only on success, so
		/// a failed reload leaves the current users, ids and friends untouched.
		/// </summary>
		static bool TryReloadUsers(string authFile, string userInfoFile, string friendsFile)
		{
			var users = new Dictionary<string, AuthenticatedUser>();
			var uids = new Dictionary<ulong, string>();
			var frs = new List<FriendEntry>();

			bool reloaded = false;
			try
			{
				XmlDocument userInfo = null;

				if (userInfoFile != null && File.Exists(userInfoFile))
				{
					userInfo = new XmlDocument();
					userInfo.XmlResolver = null;
					userInfo.Load(userInfoFile);
				}

				// Up to five attempts with 500 ms sleeps after an IOException, such as a file
				// still being written; any other exception goes to the outer catch and returns
				// false.
				for (int sleepCount = 0; sleepCount < 5; sleepCount++)
				{
					try
					{
						// Discards partial results from an attempt that failed midway.
						users.Clear(); uids.Clear(); frs.Clear();
						bool hasAuthFile = authFile != null && File.Exists(authFile);
						if (hasAuthFile)
						{
							if (Path.GetExtension(authFile).CompareTo(".xml") == 0)
							{
								var document = new XmlDocument();
								document.XmlResolver = null;
								document.Load(authFile);
								var nodes = document.SelectNodes("users/user");
								foreach (XmlElement user in nodes)
								{
									// A duplicate id makes uids.Add throw and fails the whole
									// reload, while a duplicate name silently keeps the later
									// entry.
									var id = ulong.Parse(user.GetAttribute("id"));
									var name = user.SelectSingleNode("name").InnerText;
									var hash = user.SelectSingleNode("password").InnerText;
									uids.Add(id, name);
									XmlNode userNode = null;
									if (userInfo != null)
										userNode = userInfo.SelectSingleNode("users/user[@id='" + id + "']");
									// In XML mode, a user with no user-info entry falls back to
									// its own auth element.
									if (userNode == null)
										userNode = user;
									var usr = new AuthenticatedUser(name, hash, id, userNode);
									users[name] = usr;
								}
							}
							else
							{
								using (var reader = new StreamReader(new FileStream(authFile, FileMode.Open, FileAccess.Read)))
								{
									string line;
									while ((line = reader.ReadLine()) != null)
									{
										// Each line is "name, hash, id", with blank and '#' lines
										// skipped; "viewer, abc123, 7" gives name viewer, hash
										// abc123 and id 7. A line with fewer than three fields
										// throws and fails the reload.
										string trimmed = line.TrimStart(' ', '\t');
										if (trimmed.Length == 0 || trimmed[0] == '#')
											continue;
										string[] parts = trimmed.Split(',');
										string name = parts[0].Trim();
										string hash = parts[1].Trim();
										ulong id = ulong.Parse(parts[2].Trim());
										uids.Add(id, name);
										XmlNode userNode = null;
										if (userInfo != null)
											userNode = userInfo.SelectSingleNode("users/user[@id='" + id + "']");
										var usr = new AuthenticatedUser(name, hash, id, userNode);
										users[name] = usr;
									}
								}
							}
						}

						// Each friends line is "range, username"; names not in this reload's users
						// are logged and skipped.
						if (friendsFile != null && File.Exists(friendsFile))
						{
							using (var reader = new StreamReader(new FileStream(friendsFile, FileMode.Open, FileAccess.Read)))
							{
								string line;
								while ((line = reader.ReadLine()) != null)
								{
									string trimmed = line.TrimStart(' ', '\t');
									if (trimmed.Length == 0 || trimmed[0] == '#')
										continue;
									string[] parts = trimmed.Split(',');
									var origin = IPRange.Parse(parts[0]);
									string username = parts[1].Trim();
									AuthenticatedUser user;
									if (users.TryGetValue(username, out user))
										frs.Add(new FriendEntry(origin, user));
									else
										Log.Error("Server is badly configured. Friends file contains a reference to an unknown user \"{0}\"", username);
								}
							}
						}
						// Success requires the auth file. A friends file alone is read, but its
						// entries are discarded because reloaded stays false.
						reloaded = hasAuthFile;
						break;
					}
					catch (IOException)
					{ Thread.Sleep(500); }
				}
				if (reloaded)
				{
					ClearData();
					Users = users;
					userLookup = uids;
					friends = frs;
				}
			}
			catch (Exception e)
			{
				Log.LogException(e);
				return false;
			}
			return reloaded;
		}
	}
}
