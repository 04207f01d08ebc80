/*
 * Looks up Active Directory users across the machine's domain and the domains it trusts, returning
 * a user's domain NetBIOS name, an email attribute, or the distinguished names of groups the user
 * belongs to directly or through nesting. The three public NoThrow methods wrap private lookups in
 * try/catch so that failures become null, and they hand each result to a per-instance MemoryCache
 * under a key built from the method name and the input. Every lookup starts from
 * GetDomainEntriesWithCache for the domain list. FindUser then runs a sAMAccountName search on a
 * worker task with a time limit. Values are escaped before they go into LDAP filters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElteLix.SecurePullPrint.Core;

namespace ElteLix.SecurePullPrint.Service
{
    internal class ActiveDirectorySearcher
    {
        /// <summary>
        /// Shared by the three public lookups and by the domain list; keys carry a per-method
        /// prefix, so the same user string used by different lookups maps to different entries.
        /// </summary>
        private readonly MemoryCache _cache = new MemoryCache();

        /// <summary>
        /// Read once per process on first use, from HKLM in the 32-bit registry view, and names the
        /// directory attribute that FindUser returns as email. If the key or the AdEmailField value
        /// is absent, UserPrincipalName is used.
        /// </summary>
        private static readonly Lazy<String> EmailField = new Lazy<String>(() =>
        {
            using(var hklm32 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
            using (var reg = hklm32.OpenSubKey(@"SOFTWARE\ElteLix\PrintAgent"))
            {
                return (String)reg?.GetValue("AdEmailField", "UserPrincipalName") ?? "UserPrincipalName";
            }
        });
        /// <summary>
        /// 86400 is the number of seconds in a day; it is passed as the cache lifetime for the
        /// domain and email lookups and for the domain list.
        /// </summary>
        private const int OneDay = 86400;
        
        /// <summary>
        /// Returns the NetBIOS name of the first known domain holding an account with this
        /// sAMAccountName, or null when none matches or the lookup throws; the exception is logged,
        /// not rethrown.
        /// </summary>
        public String FindUserDomainNoThrow(String user)
        {
            var cacheKey = "FindUserDomain:" + user;
            return _cache.GetOrAddValue(cacheKey, () =>
            {
                try
                {
                    var domain = FindUserDomain(user);
                    Logger.Log($"[ActiveDirectorySearcher.FindUserDomainNoThrow] Found user '{user}' in domain '{domain}'");
                    return domain;
                }
                catch (Exception ex)
                {
                    Logger.LogError($"[ActiveDirectorySearcher.FindUserDomainNoThrow] return null due to exception: {ex.Message}");
                    return null;
                }
            }, OneDay);
        }
        
        public String FindUserEmailNoThrow(String user)
        {
            var cacheKey = "FindUserEmail:" + user;
            return _cache.GetOrAddValue(cacheKey,
                () =>
                {
                    try
                    {
                        Logger.Log($"[ActiveDirectorySearcher.FindUserEmailNoThrow] Finding user '{user}' email...");
                        var email = FindUserEmail(user);
                        Logger.Log($"[ActiveDirectorySearcher.FindUserEmailNoThrow] Found user '{user}' with email '{email}'");
                        return email;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError($"[ActiveDirectorySearcher.FindUserEmailNoThrow] return null due to exception: {ex.Message}");

                        return null;
                    }
                }, OneDay);
        }
        
        /// <summary>
        /// Passes a cache lifetime of 300, far shorter than the OneDay used by the other lookups.
        /// Null means the domain or user was not resolved or a query failed.
        /// </summary>
        public String[] GetUserGroupsNoThrow(String userPrincipalName)
        {
            var cacheKey = "GetUserGroups:" + userPrincipalName;
            return _cache.GetOrAddValue(cacheKey, () =>
            {
                    try
                    {
                        var result = GetUserGroups(userPrincipalName);

                        var groupsText = (result == null) ? "<not found>" : String.Join("; ", result);
                        Logger.Log($"[ActiveDirectorySearcher.GetUserGroupsNoThrow] Got groups for user '{userPrincipalName}', ({groupsText})");
                        return result;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"[ActiveDirectorySearcher.GetUserGroupsNoThrow] return null due to exception: {ex.Message}");
                        return null;
                    }
            }, 300);
        }

        private String FindUserDomain(String user)
        {
            var domainEntries = GetDomainEntriesWithCache();
            if (domainEntries == null || domainEntries.Length == 0)
            {
                return null;
            }

            // Domains are tried in list order, computer domain first, each with a 2000 ms limit.
            // FirstOrDefault stops at the first domain where FindUser returns a record, so later
            // domains are not queried.
            var userInfo = domainEntries.FirstOrDefault(entry => FindUser(entry.Name, user, 2000) != null);
            return userInfo?.NetbiosName;
        }

        private string FindUserEmail(string userPrincipalName)
        {
            var domainEntries = GetDomainEntriesWithCache();
            if (domainEntries == null || domainEntries.Length == 0)
            {
                return null;
            }

            var user = SplitUserPrincipalName(userPrincipalName);
            // When the name carries a domain, only entries whose NetBIOS name equals it, ignoring
            // case, are searched; unlike GetUserGroups, the DNS name is not compared. For example,
            // 'CORP\alice' searches only the CORP entry, while 'alice' searches every entry in
            // order. A user who is found but has no email attribute yields null; the next domain
            // is not tried.
            return domainEntries
                .Where(x => String.IsNullOrEmpty(user.Domain) || StringComparer.OrdinalIgnoreCase.Equals(x.NetbiosName, user.Domain))
                .Select(entry => FindUser(entry.Name, user.Name, 2000))
                .Where(userRecord => userRecord != null)
                .Select(userRecord => userRecord.Item2)
                .FirstOrDefault();
        }

        /// <summary>
        /// Binds to the domain by its DNS name and delegates to the time-limited search; the entry
        /// is disposed once that search returns or times out.
        /// </summary>
        private static Tuple<string, string> FindUser(String targetDomain, String user, int timeoutInMs)
        {
            using (var entry = new DirectoryEntry($"LDAP://{targetDomain}"))
            {
                return FindUser(entry, user, timeoutInMs);
            }
        }

        private static Tuple<string, string> FindUser(DirectoryEntry domainEntry, String user, int timeoutInMs)
        {
            // Zero or a negative value means wait without limit.
            timeoutInMs = timeoutInMs > 0 ? timeoutInMs : Timeout.Infinite;
            // The search runs on a pool thread and catches its own exceptions, so a failed search
            // comes back from task.Result as null rather than as an AggregateException.
            var task = Task.Run<Tuple<string, string>>(() =>
            {
                String domainName = null;
                try
                {
                    // Read inside the try so that a failure reading the entry's name is also
                    // caught, and so the log line can show the domain when the name was read.
                    domainName = domainEntry.Name;
                    return FindUser(domainEntry, user);
                }
                catch (Exception ex)
                {
                    Logger.LogError(
                        $"[ActiveDirectorySearcher.FindUser] return null due to exception:{ex.Message} user:{user} domain:{domainName}");
                    return null;
                }
            });
            if (task.Wait(timeoutInMs))
            {
                return task.Result;
            }

            // After a time-out this returns without waiting further; the task is not cancelled and
            // may keep running.
            Logger.Log($"[ActiveDirectorySearcher.FindUser] Timed-out in {timeoutInMs}ms, return null");
            return null;
        }

        private static Tuple<string, string> FindUser(DirectoryEntry domainEntry, String user)
        {
            var searchUser = EscapeRFC2254SpecialChars(user);
            // Escaping makes parentheses, '*' and backslash in the user value match literally
            // instead of changing the filter, e.g. 'a*' becomes 'a\2a'.
            var queryString = "(&(objectClass=user)(sAMAccountName=" + searchUser + "))";
            using (var search = new DirectorySearcher(domainEntry, queryString, new[] { "distinguishedName", EmailField.Value }))
            {
                // Both limits are 5 s and are separate from the timeoutInMs wait done by the
                // caller.
                search.ClientTimeout = TimeSpan.FromSeconds(5);
                search.ServerTimeLimit = TimeSpan.FromSeconds(5);
                // FindOne gives the first match or null; sAMAccountName is unique within a domain,
                // so at most one account is expected.
                var response = search.FindOne();
                if (response == null)
                {
                    Logger.Log($"[ActiveDirectorySearcher.FindUser] User '{user}' not found in directory {domainEntry.Name}");
                    return null;
                }
                var email = response.Properties[EmailField.Value]?.OfType<string>().FirstOrDefault();
                Logger.Log($"[ActiveDirectorySearcher.FindUser] Found user {user} email {EmailField.Value}={email ?? "null"}");
                var dn = response.Properties["distinguishedName"]?.OfType<string>().FirstOrDefault();
                if (dn == null)
                {
                    dn = response.Path
                        .Split(new[] { "://" }, 2, StringSplitOptions.RemoveEmptyEntries)
                        .Last()
                        .Split(new[]{ '/' }, 2)
                        .Last();
                }
                // Item1 is the DN, used by GetUserGroups; Item2 is the email, possibly null, used
                // by FindUserEmail.
                return new Tuple<string, string>(dn, email);
            }
        }
        
        /// <summary>
        /// Bit values of the groupType attribute; Flags allows combinations such as Global plus the
        /// high bit. 0x80000000 exceeds int.MaxValue, so it needs the unchecked cast to be stored
        /// as a negative int.
        /// </summary>
        [Flags]
        private enum AdGroupType
        {
            DistributionGroup = unchecked((int)0x80000000),
            System = 1,
            Global = 2,
            DomainLocal = 4,
            Universal = 8
        }

        private String[] GetUserGroups(String userPrincipalName)
        {
            var domainEntries = GetDomainEntriesWithCache();
            if (domainEntries == null || domainEntries.Length == 0)
            {
                return null;
            }

            var user = SplitUserPrincipalName(userPrincipalName);
            // A bare name gets the first entry's NetBIOS name, which is the computer's own domain
            // because GetDomainEntries adds it first.
            if (user.Domain == null)
            {
                //if only the user name is specified, default to the current domain of the user
                user = new DomainUser(user.Name, domainEntries.First().NetbiosName);
            }

            var currentDomain = domainEntries.FirstOrDefault(x => string.Equals(x.NetbiosName, user.Domain, StringComparison.OrdinalIgnoreCase)
                                                                  || string.Equals(x.Name, user.Domain, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"User domain '{userPrincipalName}' not recognized.");

            // Uses a longer 10000 ms limit. The DN is required because the membership filter below
            // matches on member equal to that DN.
            var dn = FindUser(currentDomain.Name, user.Name, 10000)?.Item1;
            if (dn == null)
            {
                throw new InvalidOperationException($"User '{userPrincipalName}' not found in the AD.");
            }

            //1.2.840.113556.1.4.1941 is a special OID that tells AD to resolve DNs with recursive memberships.
            var queryString = $"(&(objectCategory=group)(member:1.2.840.113556.1.4.1941:={EscapeRFC2254SpecialChars(dn)}))";
            // The DN is escaped as well, since DNs can hold backslashes, e.g. 'CN=Doe\, John'
            // becomes 'CN=Doe\5c, John'. The search is rooted at the user's own domain, so only
            // groups under that domain are searched.
            using (var entry = new DirectoryEntry($"LDAP://{currentDomain.Name}"))
            using (var searcher = new DirectorySearcher(entry, queryString, new[] { "distinguishedName", "groupType" }))
            using (var groups = searcher.FindAll())
            {
                // Results that fail the type check or have unreadable properties become null in
                // GetGroupName and are dropped here.
                return groups.OfType<SearchResult>()
                    .Select(GetGroupName)
                    .Where(x => x != null)
                    .ToArray();
            }
        }

        private static DomainUser SplitUserPrincipalName(String upn)
        {
            if (String.IsNullOrEmpty(upn))
            {
                throw new ArgumentException(nameof(upn));
            }

            var parts = upn.Split('\\');
            if (parts.Length == 2)
            {
                return new DomainUser(parts[1], parts[0]);
            }

            parts = upn.Split('@');
            if (parts.Length == 2)
            {
                return new DomainUser(parts[0], parts[1]);
            }

            if (upn.Any(x => x == '\\' || x == '@'))
            {
                throw new ArgumentException($"Invalid upn '{upn}'");
            }

            return new DomainUser(upn, null);
        }

        private class DomainUser
        {
            public DomainUser(String name, string domain)
            {
                Name = name;
                Domain = domain;
            }

            public String Name { get; }

            public String Domain { get; }

            public override string ToString() => $"{Name}@{Domain}";
        }

        /// <summary>
        /// A single fixed key means all three lookups reuse the same cached domain list; an empty
        /// list makes each lookup return null at once.
        /// </summary>
        private DomainEntry[] GetDomainEntriesWithCache() => _cache.GetOrAddValue("DomainEntries", GetDomainEntries, OneDay);

        /// <summary>
        /// Builds the list with the computer's domain first, then each trusted domain whose trust
        /// is not inbound-only. A trusted domain that cannot be queried is logged and skipped. Any
        /// other failure is logged, and the entries gathered so far are returned.
        /// </summary>
        private static DomainEntry[] GetDomainEntries()
        {
            var entries = new List<DomainEntry>();
            try
            {
                using (var computerDomain = Domain.GetComputerDomain())
                {
                    var netbiosDomainName = GetNetbiosDomainName(computerDomain);
                    entries.Add(new DomainEntry(computerDomain.Name, netbiosDomainName));

                    if (TryGetTrustRelationships(computerDomain, out var relationships))
                    {
                        foreach (TrustRelationshipInformation relationship in relationships)
                        {
                            // Only inbound-only trusts are skipped; Outbound and Bidirectional
                            // trusts are kept.
                            if (relationship.TrustDirection == TrustDirection.Inbound)
                            {
                                continue;
                            }

                            //HACK vmus* due to tests environment
                            if (relationship.TargetName.StartsWith("vmus"))
                            {
                                continue;
                            }

                            try
                            {
                                // No Domain object is opened for a trusted domain, so its naming
                                // context is built from its dotted name, e.g. 'corp.example.com'
                                // gives 'DC=corp,DC=example,DC=com'.
                                var trustNetbiosDomainName = GetNetbiosDomainName(GetDomainNcName(relationship.TargetName), relationship.TargetName);
                                entries.Add(new DomainEntry(relationship.TargetName, trustNetbiosDomainName));
                            }
                            catch (Exception ex)
                            {
                                Logger.Log($"[ActiveDirectorySearcher.GetDomainEntries] Unable to query trusted domain '{relationship.TargetName}'. Error:{ex.Message}");
                            }
                        }
                    }

                }
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                //No domain - empty domain list should be returned if machine is not a domain machine
                return new DomainEntry[0];
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[ActiveDirectorySearcher.GetDomainEntries] Exception");
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Any failure is logged and reported as false, so GetDomainEntries still returns the
        /// computer's domain on its own.
        /// </summary>
        private static bool TryGetTrustRelationships(Domain computerDomain, out TrustRelationshipInformationCollection relationships)
        {
            relationships = null;
            try
            {
                relationships = computerDomain.GetAllTrustRelationships();
                return true;
            }
            catch (Exception e)
            {
                //E.x: Error: 'The specified domain either does not exist or could not be contacted.'
                Logger.Log($"[ActiveDirectorySearcher.TryGetTrustRelationships] Failed with exception: {e.Message}");
            }

            return false;
        }

        private static string GetGroupName(SearchResult group)
        {
            try
            {
                var groupName = group.Properties["distinguishedName"].OfType<string>().First();
                // First throws if either property is missing, and the catch below turns that into
                // null.
                var groupType = (AdGroupType)group.Properties["groupType"].OfType<int>().First();
                // Kept when any of the Global, DomainLocal or Universal bits is set; a group with
                // none of them is logged and dropped. The high bit is not checked.
                if ((groupType & AdGroupType.Global) == AdGroupType.Global
                    || (groupType & AdGroupType.DomainLocal) == AdGroupType.DomainLocal
                    || (groupType & AdGroupType.Universal) == AdGroupType.Universal)
                {
                    return groupName;
                }

                Logger.Log($"[ActiveDirectorySearcher.GetGroupName] Filter out group '{groupName}' due to groupType '{groupType}'");
            }
            catch (Exception ex)
            {
                Logger.LogError($"[ActiveDirectorySearcher.GetGroupName] return null due to exception: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Finds the crossRef object, in the Partitions container of the configuration naming
        /// context, whose ncName equals the domain DN, and returns its netbiosname, or null if none
        /// matches. A null target binds to the default RootDSE; otherwise it binds to the RootDSE
        /// of that target.
        /// </summary>
        private static string GetNetbiosDomainName(String ncName, string target)
        {
            var rootDsePath = target == null ? "LDAP://RootDSE" : $"LDAP://{target}/RootDSE";

            var queryString = "(&(objectCategory=crossRef)(ncName=" + EscapeRFC2254SpecialChars(ncName) + "))";

            using (var rootDse = new DirectoryEntry(rootDsePath))
            using (var configurationEntry = new DirectoryEntry($"LDAP://cn=Partitions,{rootDse.Properties["configurationNamingContext"].Value}"))
            using (var search = new DirectorySearcher(configurationEntry, queryString, new[] { "netbiosname" }))
            {
                var response = search.FindOne();
                return response?.Properties["netbiosname"]?.OfType<string>().FirstOrDefault();
            }
        }

        private static string GetNetbiosDomainName(Domain domain)
        {
            return GetNetbiosDomainName(GetDomainNcName(domain), domain.Name);
        }

        private static String GetDomainNcName(Domain domain)
        {
            using (var directoryEntry = domain.GetDirectoryEntry())
            {
                var directoryEntryPath = directoryEntry.Path;

                //"LDAP://192.168.1.104/DC=win2012,DC=local"
                if (directoryEntryPath.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
                {
                    return directoryEntryPath.Split('/').LastOrDefault();
                }
            }

            return GetDomainNcName(domain.Name);
        }

        private static string GetDomainNcName(string dottedName)
        {
            return String.Join(",", dottedName.Split('.').Select(x => $"DC={x}"));
        }

        private class DomainEntry
        {
            public DomainEntry(string name, string netbiosName)
            {
                Name = name;
                NetbiosName = netbiosName;
            }
            public string Name { get; }
            public string NetbiosName { get; }
            public override string ToString() => $"{Name} ({NetbiosName})";
        }

        /// <summary>
        /// Returns a new string in which each of the four filter metacharacters is replaced by a
        /// backslash and two hex digits; every other character is copied unchanged.
        /// </summary>
        private static string EscapeRFC2254SpecialChars(String value)
        {
            var sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                var c = value[i];
                switch (c)
                {
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '\\': sb.Append(@"\5c"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
