using System;
using System.Linq;
using System.Text;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Helpers for Active Directory (domain) account names and LDAP strings. A domain account is
    /// written either "user@domain" (user principal name) or "DOMAIN\user" (down-level logon
    /// name); a name with neither separator is a local account.
    /// </summary>
    public static class ADUtils
    {
        const char UpnSeparator = '@';
        const char DownLevelSeparator = '\\';

        /// <summary>
        /// True when <paramref name="userName"/> names a domain account: it holds an "@" or a "\".
        /// Null or empty gives false. The domain part may still be empty ("user@"); callers check
        /// <see cref="DomainNameFragment"/> for that.
        /// </summary>
        public static bool IsDomainUser(this string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            return userName.IndexOf(UpnSeparator) >= 0 || userName.IndexOf(DownLevelSeparator) >= 0;
        }

        /// <summary>
        /// The domain part of a domain account name: what follows the last "@" of "user@domain",
        /// or what precedes the first "\" of "DOMAIN\user", trimmed. An empty string for a local
        /// account or a null name.
        /// </summary>
        public static string DomainNameFragment(this string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return string.Empty;
            }

            int at = userName.LastIndexOf(UpnSeparator);
            if (at >= 0)
            {
                return userName.Substring(at + 1).Trim();
            }

            int backslash = userName.IndexOf(DownLevelSeparator);
            if (backslash >= 0)
            {
                return userName.Substring(0, backslash).Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// The account part of a domain account name: what precedes the last "@" of
        /// "user@domain", or what follows the first "\" of "DOMAIN\user", trimmed. A local
        /// account name comes back as it is; null gives an empty string.
        /// </summary>
        public static string UserNameFragment(this string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return string.Empty;
            }

            int at = userName.LastIndexOf(UpnSeparator);
            if (at >= 0)
            {
                return userName.Substring(0, at).Trim();
            }

            int backslash = userName.IndexOf(DownLevelSeparator);
            if (backslash >= 0)
            {
                return userName.Substring(backslash + 1).Trim();
            }

            return userName;
        }

        /// <summary>
        /// The distinguished name of a DNS domain, one "DC" component for each label:
        /// "corp.example.com" gives "DC=corp,DC=example,DC=com". Empty labels are skipped.
        /// </summary>
        public static string ToDistinguishedName(string domainName)
        {
            if (string.IsNullOrWhiteSpace(domainName))
            {
                return string.Empty;
            }

            var labels = domainName.Trim().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(",", labels.Select(label => "DC=" + label.Trim()));
        }

        /// <summary>
        /// The DNS domain of a distinguished name, made of its "DC" components in order:
        /// "CN=Bob,OU=Staff,DC=corp,DC=example,DC=com" gives "corp.example.com". Other components
        /// are ignored; a name without "DC" components (or null) gives an empty string. Escaped
        /// commas ("\,") inside a value do not split it.
        /// </summary>
        public static string ToFQDNName(string distinguishedName)
        {
            if (string.IsNullOrEmpty(distinguishedName))
            {
                return string.Empty;
            }

            var labels = SplitDistinguishedName(distinguishedName)
                .Select(rdn => rdn.Trim())
                .Where(rdn => rdn.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(rdn => rdn.Substring(3).Trim())
                .Where(label => label.Length > 0);
            return string.Join(".", labels);
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter (RFC 4515): "\", "*", "(", ")" and
        /// NUL become "\5c", "\2a", "\28", "\29" and "\00", so a user-typed name cannot change the
        /// filter. Null gives an empty string.
        /// </summary>
        public static string EscapeLdapSearchFilter(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Splits a distinguished name at the commas that separate its components, leaving
        /// backslash-escaped characters inside their component.
        /// </summary>
        static string[] SplitDistinguishedName(string distinguishedName)
        {
            var parts = new System.Collections.Generic.List<string>();
            var current = new StringBuilder();
            for (int i = 0; i < distinguishedName.Length; i++)
            {
                char c = distinguishedName[i];
                if (c == '\\' && i + 1 < distinguishedName.Length)
                {
                    current.Append(c).Append(distinguishedName[++i]);
                }
                else if (c == ',')
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            parts.Add(current.ToString());
            return parts.ToArray();
        }
    }
}
