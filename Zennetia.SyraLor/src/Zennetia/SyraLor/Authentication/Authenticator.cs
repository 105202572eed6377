/*
 * Gets an authentication token from a server in two HTTP round trips to auth.aspx, and can also
 * build tokens locally with AuthTokenCodec. The first request sends the username, mask, lifetime
 * and an optional client address. It gets back a comma-separated login token, request ID and
 * optional protocol version. The client then hashes the username, password and login token with
 * MD5 or SHA-512, according to that version, and sends the hash in a second request. That reply
 * holds the token, the server's expiry ticks and the server's mask. Failed requests that carry an
 * X-Authentication header are turned into specific exception types.
 */
namespace Zennetia.SyraLor.Authentication {
    public class Authenticator {
        public Authenticator() {
        }

        /// <summary>
        /// Calls the full overload and throws away the mask and expiry the server actually granted.
        /// </summary>
        public static System.Guid GetAuthToken(string server, string username, string password, System.Net.IPAddress client, int mask, System.DateTime expiry) {
            System.DateTime serverExpiry;
            int serverMask;
            return GetAuthToken(server, username, password, client, mask, expiry, out serverMask, out serverExpiry);
        }

        public static System.Guid GetAuthToken(string server, string username, string password, System.Net.IPAddress client, int mask, System.TimeSpan expiry) {
            System.DateTime serverExpiry;
            int serverMask;
            return GetAuthToken(server, username, password, client, mask, expiry, out serverMask, out serverExpiry);
        }

        public static System.Guid GetAuthToken(string server, string username, string password, System.Net.IPAddress client, int mask, System.DateTime expiry, out int servermask, out System.DateTime serverexpiry) {
            // Turns the absolute expiry into the remaining lifetime measured against UtcNow, so
            // expiry is read as UTC. A time already past gives a zero lifetime instead of a
            // negative one.
            long remaining = expiry.Ticks - System.DateTime.UtcNow.Ticks;
            System.TimeSpan validFor;
            if (remaining > 0) {
                validFor = new System.TimeSpan(remaining);
            } else {
                validFor = new System.TimeSpan();
            }
            return GetAuthToken(server, username, password, client, mask, validFor, out servermask, out serverexpiry);
        }

        public static System.Guid GetAuthToken(string server, string username, string password, System.Net.IPAddress client, int mask, System.TimeSpan expiry, out int servermask, out System.DateTime serverexpiry) {
            if (server.StartsWith("/")) {
                server = "http://localhost" + server;
            }
            if (!server.EndsWith("/")) {
                server += "/";
            }
            server += "auth.aspx";
            System.Text.StringBuilder query = new System.Text.StringBuilder();
            query.Append("?m=GetLoginToken&username=");
            // A null username appends nothing after "username=".
            query.Append(username == null ? null : System.Uri.EscapeDataString(username));
            query.Append("&mask=");
            query.Append(mask.ToString());
            query.Append("&expires=");
            // The invariant culture keeps the decimal separator a dot whatever the local culture
            // is.
            query.Append(expiry.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
            query.Append("&expiry=");
            // The same lifetime is also sent as absolute UTC ticks.
            System.DateTime expiresAt = System.DateTime.UtcNow;
            expiresAt = expiresAt.Add(expiry);
            query.Append(expiresAt.Ticks);
            if (client != null) {
                query.Append("&ipAddress=");
                query.Append(System.Uri.EscapeUriString(client.ToString()));
            }
            string[] loginResponse;
            try {
                System.Net.WebRequest request = System.Net.WebRequest.Create(new System.Uri(server + query.ToString()));
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse()) {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream())) {
                        loginResponse = reader.ReadToEnd().Split(new char[] {
                            ','
                        });
                    }
                }
            } catch (System.Net.WebException ex) {
                // ex.Response is null when no HTTP response arrived, and in that case the original
                // exception is thrown again.
                System.Net.HttpWebResponse errorResponse = (System.Net.HttpWebResponse)ex.Response;
                if (errorResponse != null) {
                    // A 403 response with the header maps to a specific exception, and a 401 maps
                    // to UnauthorizedException. Any other failure is thrown again unchanged.
                    if (errorResponse.StatusCode == System.Net.HttpStatusCode.Forbidden && errorResponse.Headers["X-Authentication"] != null) {
                        throw CreateAuthenticationException(errorResponse);
                    }
                    if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                        throw new Zennetia.SyraLor.GeoStream.Authentication.UnauthorizedException();
                    }
                }
                throw ex;
            }
            // Field 0 is the login token, field 1 the request ID echoed in the next call, and
            // field 2 the optional version. A missing field leaves the version at 1. An unparsable
            // one makes TryParse set it to 0, which still selects MD5.
            System.Guid loginToken = new System.Guid(loginResponse[0]);
            int version = 1;
            if (loginResponse.Length > 2) {
                int.TryParse(loginResponse[2], out version);
            }
            // Capped at 2, so any newer version the server reports falls back to SHA-512.
            version = System.Math.Min(version, (int)AuthVersion.Version2_SHA512);
            System.Security.Cryptography.HashAlgorithm hashAlgorithm = CreateHashAlgorithm(version);
            string credentials;
            // The hash object is disposed as soon as the credentials are computed.
            using (hashAlgorithm) {
                credentials = GenerateLoginCredentials(username, password, loginToken, hashAlgorithm);
            }
            // The credentials are escaped because Base64 text can contain '+', '/' and '='.
            string authQuery = string.Format(@"?m=GetAuthToken&logintok={0}&id={1}&v={2}", System.Uri.EscapeDataString(credentials), loginResponse[1], version);
            string[] authResponse;
            try {
                System.Net.WebRequest request = System.Net.WebRequest.Create(new System.Uri(server + authQuery));
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse()) {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream())) {
                        authResponse = reader.ReadToEnd().Split(new char[] {
                            ','
                        });
                    }
                }
            } catch (System.Net.WebException ex) {
                System.Net.HttpWebResponse errorResponse = (System.Net.HttpWebResponse)ex.Response;
                if (errorResponse != null) {
                    if (errorResponse.StatusCode == System.Net.HttpStatusCode.Forbidden && errorResponse.Headers["X-Authentication"] != null) {
                        throw CreateAuthenticationException(errorResponse);
                    }
                    if (errorResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                        throw new Zennetia.SyraLor.GeoStream.Authentication.UnauthorizedException();
                    }
                }
                throw ex;
            }
            // The reply fields are the token, the expiry as DateTime ticks, and the mask.
            serverexpiry = new System.DateTime(long.Parse(authResponse[1]));
            servermask = int.Parse(authResponse[2]);
            return new System.Guid(authResponse[0]);
        }

        /// <summary>
        /// Version 1 or lower selects MD5, and any higher version selects SHA-512.
        /// </summary>
        internal static System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(int version) {
            System.Security.Cryptography.HashAlgorithm algorithm;
            if (version <= (int)AuthVersion.Version1_MD5) {
                algorithm = System.Security.Cryptography.MD5.Create();
            } else {
                algorithm = new System.Security.Cryptography.SHA512CryptoServiceProvider();
            }
            return algorithm;
        }

        /// <summary>
        /// Chooses the exception type by the prefix of the X-Authentication header. The
        /// UnauthorizedIp and RequestedValidTimeTooLong forms carry an argument in the second
        /// comma-separated field: an IP address or a number.
        /// </summary>
        private static Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException CreateAuthenticationException(System.Net.HttpWebResponse response) {
            Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException exception;
            if (response.Headers["X-Authentication"].StartsWith("AuthenticationRequiredException")) {
                exception = new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationRequiredException();
            } else if (response.Headers["X-Authentication"].StartsWith("AuthenticationTokenExpiredException")) {
                exception = new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationTokenExpiredException();
            } else if (response.Headers["X-Authentication"].StartsWith("NoSuchUserException")) {
                exception = new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException("No such user");
            } else if (response.Headers["X-Authentication"].StartsWith("NoSuchUserIdException")) {
                exception = new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException("Unknown User ID");
            } else if (response.Headers["X-Authentication"].StartsWith("UnauthorizedException")) {
                exception = new Zennetia.SyraLor.GeoStream.Authentication.UnauthorizedException();
            } else if (response.Headers["X-Authentication"].StartsWith("UnauthorizedIpException")) {
                string[] parts = response.Headers["X-Authentication"].Split(new char[] {
                    ','
                });
                exception = new Zennetia.SyraLor.GeoStream.Authentication.UnauthorizedIpException(System.Net.IPAddress.Parse(parts[1]));
            } else if (response.Headers["X-Authentication"].StartsWith("RequestedValidTimeTooLongException")) {
                string[] parts = response.Headers["X-Authentication"].Split(new char[] {
                    ','
                });
                exception = new Zennetia.SyraLor.GeoStream.Authentication.RequestedValidTimeTooLongException(uint.Parse(parts[1]));
            } else {
                exception = new Zennetia.SyraLor.GeoStream.Authentication.AuthenticationException("Unexpected authentication exception.");
            }
            return exception;
        }

        /// <summary>
        /// Builds a token locally from the server key with no network call. It throws
        /// AuthenticationException when the user ID is above MaxUserId, the mask is over 32, or the
        /// expiry is before the codec's epoch.
        /// </summary>
        public static System.Guid GenerateAuthToken(System.Guid serverKey, ulong userId, string password, System.Net.IPAddress client, uint mask, System.DateTime expiry) {
            NativeInterop.AuthTokenCodec codec = new NativeInterop.AuthTokenCodec(serverKey);
            return codec.EncryptToken(new NativeInterop.ActivityRecord(userId, new NativeInterop.IPRange(client, mask), expiry));
        }

        protected static string GenerateLoginCredentials(string username, string password, System.Guid loginToken, System.Security.Cryptography.HashAlgorithm hashAlgorithm) {
            byte[] input = CombineCredentials(username, password, loginToken);
            byte[] hash = hashAlgorithm.ComputeHash(input);
            // An MD5 hash is 16 bytes and is sent as Guid text. SHA-512's 64 bytes are sent as
            // Base64 instead.
            if (hash.Length == 16) {
                return new System.Guid(hash).ToString();
            }
            return System.Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Joins the UTF-8 username, the UTF-8 password and then the 16 Guid bytes, with no
        /// separator between them. For example, "ab" and "cd" give 2 + 2 + 16 = 20 bytes, and the
        /// server must build the same sequence.
        /// </summary>
        private static byte[] CombineCredentials(string username, string password, System.Guid loginToken) {
            byte[] userBytes = System.Text.Encoding.UTF8.GetBytes(username);
            byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] tokenBytes = loginToken.ToByteArray();
            int length = tokenBytes.Length + userBytes.Length + passwordBytes.Length;
            byte[] combined = new byte[length];
            userBytes.CopyTo(combined, 0);
            passwordBytes.CopyTo(combined, userBytes.Length);
            tokenBytes.CopyTo(combined, userBytes.Length + passwordBytes.Length);
            return combined;
        }

        [Zennetia.SyraLor.Internal.Unobfuscated]
        internal enum AuthVersion {
            /// <summary>
            /// These values match the version field in the login reply and the v parameter of the
            /// second request.
            /// </summary>
            Version1_MD5 = 1,
            Version2_SHA512 = 2
        }
    }
}
