/*
 * Signs a domain user in to the directory over LDAP with SSL, then answers group queries over the
 * connection that the sign-in leaves open. Authenticate checks that the name carries a domain and
 * resolves that domain in DNS. InitializeLdapConnection then replaces any earlier connection and
 * binds with the credentials. IsGroup and GetGroupMembers send their searches through that stored
 * connection, so they depend on a prior successful Authenticate. During the handshake, SSLHandler
 * accepts a certificate only if its chain builds and MatchesServerName finds the server among its
 * names. Dispose detaches the handler and closes the connection.
 */
using AppAndDevice;
using AppCommon;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Utilities.Internal.Shared;

namespace AppWindows
{
    public class ADHelper : IADHelper, IDisposable
    {
        /// <summary>
        /// Codes compared with LdapException.ErrorCode after a failed bind. They only choose the
        /// log message, since every LdapException ends in false.
        /// </summary>
        const int InvalidCredentials = 49;
        const int SSLHandshakeFailed = 113;
        const int CertificateAuthorityNotTrusted = 91;
        const int CertificateVerificationFailed = -2146233087;
        const int LdapServerUnavailable = 81;
        const int SecuredDomainPort = 636;

        static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Replaced by each InitializeLdapConnection call and read by both query methods; it is
        /// null until the first bind attempt.
        /// </summary>
        LdapConnection ldapConnection;

        /// <summary>
        /// Returns true only when the name has a domain, the domain resolves and the bind succeeds.
        /// A name without a domain returns false with no network access. Socket and argument errors
        /// from the lookup are rethrown rather than turned into false.
        /// </summary>
        public bool Authenticate(string userName, string password)
        {
            bool result = false;

            if (ADUtils.IsDomainUser(userName) == true)
            {
                string domainAddress = ADUtils.DomainNameFragment(userName);

                try
                {
                    // Resolution only proves that the domain name exists. The connection is
                    // addressed by the domain part of the user name, not by this host name.
                    domainAddress = Dns.GetHostEntry(domainAddress)?.HostName;

                    if (String.IsNullOrEmpty(domainAddress) == false)
                    {
                        if (InitializeLdapConnection(userName, password, domainAddress))
                        {
                            result = true;
                        }
                        else
                        {
                            Log.Error($"Unable to connect to {domainAddress} with the passed-in credentials.");
                        }
                    }
                    else
                    {
                        Log.Error("Unable to find a domain controller for the domain " + domainAddress);
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
                {
                    Log.Error("Unable to resolve host " + domainAddress);
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the DN of the first group that has members and whose account name matches, or
        /// null when the name has no domain or nothing matches; count then stays 0.
        /// </summary>
        public string IsGroup(string groupName, out int count)
        {
            count = 0;

            if (ADUtils.IsDomainUser(groupName) == false)
            {
                return null;
            }

            var search = new SearchRequest(ADUtils.ToDistinguishedName(ADUtils.DomainNameFragment(groupName)), "(&(objectClass=Group)(member=*)(sAMAccountName=" + ADUtils.EscapeLdapSearchFilter(ADUtils.UserNameFragment(groupName)) + "))", SearchScope.Subtree);
            var response = ldapConnection?.SendRequest(search) as SearchResponse;

            foreach (SearchResultEntry result in response?.Entries)
            {
                string[] members = (result?.Attributes["member"]?.GetValues(typeof(string))) as string[];
                // The text between the first three characters and the first comma of each member
                // DN is its leading value. 'CN=Alice,OU=Staff,DC=corp,DC=local' gives 'Alice' and
                // is counted. A value containing 'S-1', as a written-out security identifier does,
                // is left out.
                count = members?.Where(x => x.Substring(3, x.IndexOf(',') - 3)?.Contains("S-1") == false)?.Count() ?? 0;
                return result?.DistinguishedName;
            }

            return null;
        }

        public IEnumerable<DomainUser> GetGroupMembers(string dn)
        {
            string dcComponent = null;
            // The leading comma lets a DN that starts with DC= match, and it shifts the index by
            // one so the index lands just past the comma in the original string. For
            // 'CN=Admins,OU=Groups,DC=corp,DC=local' the index is 20, and Substring gives
            // 'DC=corp,DC=local'.
            if (("," + dn.ToUpperInvariant()).Contains(",DC="))
            {
                int index = ("," + dn.ToUpperInvariant()).IndexOf(",DC=", StringComparison.Ordinal);
                dcComponent = dn.Substring(index);
            }
            else
            {
                yield break;
            }

            // memberof must equal the DN exactly, so only direct members are found; members of
            // nested groups are not expanded.
            var search = new SearchRequest(dcComponent, "(&(|(objectClass=user)(objectClass=group))(memberof=" + ADUtils.EscapeLdapSearchFilter(dn) + "))", SearchScope.Subtree, "displayName", "sAMAccountName", "distinguishedName");
            var response = ldapConnection?.SendRequest(search) as SearchResponse;

            foreach (SearchResultEntry result in response?.Entries)
            {
                string displayname = (result?.Attributes["displayName"]?.GetValues(typeof(string))?[0] as string)
                    ?? (result?.Attributes["sAMAccountName"]?.GetValues(typeof(string))?[0] as string);

                string logonname = (result?.Attributes["sAMAccountName"]?.GetValues(typeof(string))?[0] as string) + "@"
                    + ADUtils.ToFQDNName(result?.Attributes["distinguishedName"]?.GetValues(typeof(string))?[0] as string);

                if (!string.IsNullOrEmpty(displayname))
                {
                    var domainUser = new DomainUser()
                    {
                        DisplayName = displayname,
                        LogonName = logonname
                    };
                    yield return domainUser;
                }
            }
        }

        public void Dispose()
        {
            if (ldapConnection?.SessionOptions.SecureSocketLayer == true)
            {
                ldapConnection.SessionOptions.VerifyServerCertificate -= SSLHandler;
            }
            ldapConnection?.Dispose();
        }

        #region Helpers

        /// <summary>
        /// Every LdapException and AuthenticationException becomes false after a warning. Other
        /// exceptions are logged and rethrown, and they pass out of Authenticate, whose filter
        /// catches only socket and argument errors. domainAddress is only checked for being blank.
        /// </summary>
        bool InitializeLdapConnection(string userName, string password, string domainAddress)
        {
            bool result = false;
            if (String.IsNullOrWhiteSpace(domainAddress))
            {
                return false;
            }

            // MatchesServerName later compares the certificate with this same server string.
            var id = new LdapDirectoryIdentifier(ADUtils.DomainNameFragment(userName), SecuredDomainPort);

            ldapConnection?.Dispose();
            ldapConnection = new LdapConnection(id)
            {
                AuthType = AuthType.Negotiate // requires the domain address to be properly cased
            };
            ldapConnection.SessionOptions.SecureSocketLayer = true;
            // Attached before Bind because the handshake, and with it the certificate check, runs
            // inside the bind.
            ldapConnection.SessionOptions.VerifyServerCertificate += SSLHandler;


            try
            {
                var creds = new NetworkCredential(userName, password);
                ldapConnection.Credential = creds;
                ldapConnection.Bind();
                return true;
            }
            catch (Exception ex)
            {
                if (ex is LdapException ldapEx)
                {
                    if (ldapEx.ErrorCode == InvalidCredentials)
                    {
                        Log.Warn($"LDAP Error Code={ldapEx.ErrorCode} for user={userName}.", ex);
                        result = false;
                    }
                    else if (ldapEx.ErrorCode == SSLHandshakeFailed || ldapEx.ErrorCode == CertificateAuthorityNotTrusted || ldapEx.ErrorCode == LdapServerUnavailable)
                    {
                        Log.Warn($"LDAP Error Code={ldapEx.ErrorCode} Failure binding the LDAP connection for user={userName}.");
                        result = false;
                    }
                    else
                    {
                        Log.Warn($"LDAP Error Code={ldapEx.ErrorCode} for user={userName}.", ex);
                        result = false;
                    }
                }
                else if (ex is AuthenticationException authEx)
                {
                    Log.Warn($"AuthenticationException Error Code={authEx.HResult} for user={userName}.", ex);
                    result = false;
                }
                else
                {
                    Log.Error(ex.ToString());
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// A server certificate is accepted only if its chain builds against the local trust store
        /// and it is issued for the server name used by the connection.
        /// A null certificate is rejected.
        /// </summary>
        bool SSLHandler(LdapConnection connection, X509Certificate certificate)
        {
            bool result = false;

            var rawCertData = certificate?.GetRawCertData();
            if (rawCertData != null)
            {
                using (var cert2 = new X509Certificate2(rawCertData))
                using (var chain = new X509Chain())
                {
                    result = chain.Build(cert2) && MatchesServerName(connection, cert2);
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the connection's server name with the DNS names of the certificate's subject
        /// alternative name extension, or with the subject name when there are none. The server
        /// name is the domain, so a name of one of its controllers matches too.
        /// </summary>
        internal static bool MatchesServerName(LdapConnection connection, X509Certificate2 cert)
        {
            string host = (connection?.Directory as LdapDirectoryIdentifier)?.Servers?.FirstOrDefault();
            if (String.IsNullOrEmpty(host))
            {
                return false;
            }

            var names = new List<string>();
            // Walks the extension's DER bytes by hand as tag, length, then content. A length byte
            // above 0x7F gives, in its low seven bits, the count of following big-endian length
            // bytes: 0x81 0x90 means 144.
            byte[] d = cert.Extensions["2.5.29.17"]?.RawData;
            int i = 0;
            while (d != null && i + 1 < d.Length)
            {
                byte tag = d[i++];
                int len = d[i++];
                if (len > 0x7F)
                {
                    int n = len & 0x7F;
                    len = 0;
                    while (n-- > 0 && i < d.Length) len = (len << 8) | d[i++];
                }
                // The outer sequence is entered, not skipped. i stays at the start of its content,
                // so the next pass reads the first name inside it.
                if (tag == 0x30) continue; // outer sequence of names
                // A length that runs past the buffer, or turns negative after too many length
                // bytes, ends the walk with the names read so far.
                if (len < 0 || i + len > d.Length) break;
                // 0x82 is context tag [2], which a GeneralName uses for a DNS name; other name
                // kinds are stepped over by their length.
                if (tag == 0x82) names.Add(System.Text.Encoding.ASCII.GetString(d, i, len));
                i += len;
            }
            if (names.Count == 0)
            {
                names.Add(cert.GetNameInfo(X509NameType.SimpleName, false));
            }

            // A name matches exactly, by suffix, or as a one-level wildcard. With host
            // 'corp.local', 'dc1.corp.local' matches by suffix. With host 'dc1.corp.local', dot is
            // 3 and '*.corp.local' matches, because both sides reduce to '.corp.local'. With host
            // 'a.b.corp.local' the wildcard fails, because '.b.corp.local' differs.
            int dot = host.IndexOf('.');
            return names.Any(x => x != null
                && (String.Equals(x, host, StringComparison.OrdinalIgnoreCase)
                    || x.EndsWith("." + host, StringComparison.OrdinalIgnoreCase)
                    || (x.StartsWith("*.", StringComparison.Ordinal) && dot > 0
                        && String.Equals(x.Substring(1), host.Substring(dot), StringComparison.OrdinalIgnoreCase))));
        }
        #endregion
    }
}
