// Stands in for VideoOS.Platform.SDK.Environment and VideoOS.Platform.Login: servers added with their
// credentials and logged in against the users of the simulated site.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VideoOS.Platform.Login;

namespace VideoOS.Platform.SDK
{
    public static class Environment
    {
        public static void Initialize() => SimulatedSite.Load();

        /// <summary>
        /// masterOnly is ignored here in both overloads, while the SDK uses it to decide whether
        /// child sites are logged into along with the master site.
        /// </summary>
        public static void AddServer(Uri uri, CredentialCache credentialCache, bool masterOnly) =>
            LoginSettingsCache.Add(uri, credentialCache.GetCredential(uri, "Basic"), "Basic");

        public static void AddServer(Uri uri, NetworkCredential credential, bool masterOnly) =>
            LoginSettingsCache.Add(uri, credential, "Windows");

        /// <summary>Succeeds when the server is the site and the credential is one of its users.</summary>
        public static void Login(Uri uri, bool masterOnly)
        {
            var settings = LoginSettingsCache.GetLoginSettings(uri.ToString());
            NetworkCredential c = settings.Credential;
            settings.LoggedIn = uri.Authority == SimulatedSite.Address && c != null && SimulatedSite.Users.Any(u =>
                (string)u.Attribute("Name") == c.UserName && (string)u.Attribute("Password") == c.Password
                && (string)u.Attribute("Auth") == settings.Authentication
                && string.Equals((string)u.Attribute("Domain") ?? "", c.Domain ?? "", StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsLoggedIn(Uri uri) => LoginSettingsCache.GetLoginSettings(uri.ToString())?.LoggedIn == true;

        public static void Logout(Uri uri) => LoginSettingsCache.GetLoginSettings(uri.ToString()).LoggedIn = false;
    }
}

namespace VideoOS.Platform.Login
{
    public class LoginSettings
    {
        internal NetworkCredential Credential;
        internal string Authentication;
        internal bool LoggedIn;
    }

    public static class LoginSettingsCache
    {
        internal static readonly Dictionary<string, LoginSettings> All = new Dictionary<string, LoginSettings>();

        internal static void Add(Uri uri, NetworkCredential credential, string authentication) =>
            All[uri.Authority] = new LoginSettings { Credential = credential, Authentication = authentication };

        public static LoginSettings GetLoginSettings(string uri)
        {
            All.TryGetValue(new Uri(uri).Authority, out LoginSettings settings);
            return settings;
        }
    }

    public static class Util
    {
        public static CredentialCache BuildCredentialCache(Uri uri, string user, string password, string authenticationType)
        {
            var cache = new CredentialCache();
            cache.Add(uri, authenticationType, new NetworkCredential(user, password));
            return cache;
        }
    }
}
