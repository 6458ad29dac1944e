/*
 * Authenticates a domain user over LDAP and gathers every group the user belongs to, directly or
 * through nested groups. Authenticate reuses a kept connection for the user's domain or opens one
 * on the secure or plain port, binds with the given credentials, then GetGroups follows memberOf
 * links through GetGroupsForUserCore. Bound connections stay in ldapConnectionList until Dispose
 * releases them all. A protocol error while using SSL retries once without SSL and reports that
 * change back through useSSL.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Utilities.Internal.Shared;

namespace AppWindows {
    public class ADHelper2 {
        const int DomainPort = 389;
        const int SecuredDomainPort = 636;
        const int BadUserNameOrPasswordErrorCode = 49;
        const int ProtocolErrorCode = 81;
        bool disposed;
        /// <summary>
        /// Holds connections after a successful bind; later calls find one by domain name, ignoring
        /// case, and Dispose releases every entry.
        /// </summary>
        List<LdapConnection> ldapConnectionList = new List<LdapConnection>();

        public ADHelper2() {
        }
        /// <summary>
        /// Returns false with an empty group list for a non-domain user name or a
        /// BadUserNameOrPasswordErrorCode failure; any other LDAP error removes and disposes the
        /// connection and is rethrown, except the SSL protocol-error retry.
        /// </summary>
        public bool Authenticate(string userName, string password, out List<string> groups, ref bool useSSL) {
            if(ADUtils.IsDomainUser(userName)) {
                LdapConnection ldapConnection = null;
                // Compares SessionOptions.DomainName with the domain fragment of userName in lower
                // case, so "CORP" and "corp" share one connection.
                if(!ldapConnectionList.Any(x => x?.SessionOptions.DomainName?.ToLowerInvariant() == ADUtils.DomainNameFragment(userName).ToLowerInvariant())) {
                    ldapConnection = new LdapConnection(new LdapDirectoryIdentifier(ADUtils.DomainNameFragment(userName), useSSL ? SecuredDomainPort : DomainPort)) {
                        AuthType = AuthType.Negotiate
                    };
                    ldapConnection.SessionOptions.SecureSocketLayer = useSSL;
                    // The server certificate is accepted or refused by SSLHandler.
                    ldapConnection.SessionOptions.VerifyServerCertificate += SSLHandler;
                } else
                    ldapConnection = ldapConnectionList.FirstOrDefault(x => x?.SessionOptions.DomainName?.ToLowerInvariant() == ADUtils.DomainNameFragment(userName).ToLowerInvariant());
                try {
                    NetworkCredential credentials = new NetworkCredential(userName, password);
                    ldapConnection.Credential = credentials;
                    ldapConnection.Bind();
                    groups = GetGroups(ldapConnection, ADUtils.DomainNameFragment(userName), ADUtils.UserNameFragment(userName));
                    ldapConnectionList.Add(ldapConnection);
                    return true;
                } catch(LdapException ldapException) {
                    // A bad user name or password leaves the connection in place and falls through
                    // to return false.
                    if(ldapException.ErrorCode != BadUserNameOrPasswordErrorCode) {
                        ldapConnectionList.RemoveAll(c => c == ldapConnection);
                        ldapConnection.Dispose();
                        // The retry recurses with useSSL false, so it can happen only once per
                        // call, and the caller's flag stays false afterwards.
                        if(ldapException.ErrorCode == ProtocolErrorCode & useSSL) {
                            useSSL = false;
                            return Authenticate(userName, password, out groups, ref useSSL);
                        } else
                            throw;
                    }
                }
            }
            groups = new List<string>();
            return false;
        }
        public void Dispose() {
            if(!disposed) {
                foreach(LdapConnection ldapConnection in ldapConnectionList) {
                    ldapConnection.Dispose();
                }
                disposed = true;
            }
        }
        /// <summary>
        /// Accepts the certificate only when it passes X509Certificate2.Verify and
        /// ADHelper.MatchesServerName agrees for this connection; a certificate without raw data is
        /// refused.
        /// </summary>
        bool SSLHandler(LdapConnection connection, X509Certificate certificate) {
            bool result = false;
            var rawData = certificate.GetRawCertData();
            if(rawData != null) {
                X509Certificate2 certificate2 = new X509Certificate2(rawData);
                result = certificate2.Verify() && ADHelper.MatchesServerName(connection, certificate2);
            }
            return result;
        }
        /// <summary>
        /// Depth-first walk: each new group is looked up again by its user-name fragment, and
        /// result.Add rejects repeats so cycles end. Example: user in A, A in B, B in A gives {A,
        /// B}.
        /// </summary>
        List<string> GetGroups(LdapConnection ldapConnection, string domainName, string userName) {
            HashSet<string> result = new HashSet<string>();
            Stack<string> toVisit = new Stack<string>(GetGroupsForUserCore(ldapConnection, domainName, userName));
            while(toVisit.Count > 0) {
                string v = toVisit.Pop();
                if(result.Add(v)) {
                    foreach(string newVertex in GetGroupsForUserCore(ldapConnection, domainName, ADUtils.UserNameFragment(v))) {
                        toVisit.Push(newVertex);
                    }
                }
            }
            return result.ToList();
        }
        IEnumerable<string> GetGroupsForUserCore(LdapConnection ldapConnection, string domainName, string userName) {
            // Searches the whole domain subtree for the account by escaped sAMAccountName,
            // fetching only cn and memberOf.
            SearchRequest searchRequest = new SearchRequest(ADUtils.ToDistinguishedName(domainName), "(sAMAccountName=" + ADUtils.EscapeLdapSearchFilter(userName) + ")", SearchScope.Subtree, new string[] { "cn", "memberOf" });
            SearchResponse searchResponse = (SearchResponse)ldapConnection.SendRequest(searchRequest);
            // No match, or more than one, yields no groups.
            if(searchResponse.Entries.Count == 1) {
                var entry = searchResponse.Entries[0];
                // When memberOf is missing the lifted comparison is false, so the loop body never
                // runs.
                for(var index = 0; index < entry.Attributes["memberOf"]?.Count; index++) {
                    foreach(var group in GetGroupsFromDirectoryString(entry.Attributes["memberOf"][index].ToString()))
                        yield return group;
                }
            }
        }
        internal static IEnumerable<string> GetGroupsFromDirectoryString(string value) {
            var groupName = GetGroupNameFromDirectoryString(value);
            if(!string.IsNullOrEmpty(groupName))
                yield return groupName;
        }
        /// <summary>
        /// Takes the first CN value of a distinguished name and appends "@" plus ADUtils.ToFQDNName
        /// of the whole string; returns null when the string does not start with "CN=".
        /// </summary>
        internal static string GetGroupNameFromDirectoryString(string value) {
            Match m = Regex.Match(value, @"^CN=([^,]*)");
            if(!m.Success)
                return null;
            return m.Groups[1].Value + "@" + ADUtils.ToFQDNName(value);
        }
    }
}
