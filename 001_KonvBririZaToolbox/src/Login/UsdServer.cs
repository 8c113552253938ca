/*
 * Checks a user's credentials against a server whose address is read from the current user's
 * registry, under a subkey named by the constructor's database id. When not forced and the
 * AdHelper domain check passes, Login lets a fixed user name through without a password. Otherwise
 * it needs a password, probes a module endpoint, then posts a password-grant token request, and
 * only an OK reply counts as success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using KonvToolbox;

namespace KonvBririZaToolbox.Login
{
    public class UsdServer
    {
        private readonly string _dbid;
        public UsdServer(string dbid)
        {
            _dbid = dbid;
        }
        
        public bool Login(string serviceno, string dlgUser, string dlgPassword, bool forcelogin)
        {
            if (string.IsNullOrEmpty(dlgUser)) return false;

            if (forcelogin == false)
            {
                if (AdHelper.IsValdafenDomain())
                {
                    if (dlgUser.ToLower().Equals("sysop"))
                    {
                        return true;
                    }
                }
            }

            // From here on, an empty password always fails, even for the fixed user name.
            if (string.IsNullOrEmpty(dlgPassword)) return false;

            try
            {
                var serverAddress = LoadValue();
                var uid = dlgUser;
                var pswd = dlgPassword;
                var client = "YOUR_CLIENT_ID";

                var http = new HttpClient();
                // Any non-success status here throws and ends in the catch, so the token request
                // is never sent.
                HttpResponseMessage resp = http.GetAsync(Combine(serverAddress, "/api/generelt/modulsikkerhed")).Result;
                resp.EnsureSuccessStatusCode();
                // This invariant-culture UTC time text goes in clear before the '@' and also into
                // the hashed input, e.g. service number S gives time@MD5(S+time).
                var date = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);

                var forPost = new Dictionary<string, string>()
                {
                    { "grant_type", "password" },
                    { "scope", "api offline_access" },
                    { "client_id", client },
                    { "client_secret", date + "@" + Encrypt( serviceno + date) },
                    { "username", uid },
                    { "password", pswd }
                };

                var content = new FormUrlEncodedContent(forPost);
                var url = Combine(serverAddress, "/identityserverservice/connect/token");

                var postResp = http.PostAsync(url, content).Result;
                postResp.EnsureSuccessStatusCode();
                // EnsureSuccessStatusCode already throws for non-2xx codes; other 2xx codes such
                // as 204 fall through and return false.
                if (postResp.StatusCode == System.Net.HttpStatusCode.OK) return true;
            }
            catch (Exception e)
            {
                // Network, HTTP and URI errors, including an empty server address, are only
                // written to the console and give false.
                Console.WriteLine(e);
            }

            return false;
        }

        public bool Login(string serviceno, string dlgUser, string dlgPassword)
        {
            return Login(serviceno, dlgUser, dlgPassword, false);
        }
        #region Public Functions

        /// <summary>
        /// Returns the first value whose name contains SERVERADDRESS in any letter case, or an
        /// empty string when the key or such a value is missing.
        /// </summary>
        private string LoadValue()
        {
            var rk = Microsoft.Win32.Registry.CurrentUser;
            var keyNames = rk.OpenSubKey("SOFTWARE\\Valdafen System Design\\" + _dbid)?.GetValueNames();
            if (keyNames != null)
                foreach (var s in keyNames)
                {
                    var value = rk.OpenSubKey("SOFTWARE\\Valdafen System Design\\" + _dbid)?.GetValue(s).ToString();
                    if (s.ToLower().Contains("SERVERADDRESS".ToLower()))
                    {
                        return value;
                    }
                }

            return "";
        }
        /// <summary>
        /// A relative path starting with a slash replaces any path on the base address, keeping
        /// only its scheme, host and port.
        /// </summary>
        public Uri Combine(string absolute, string relative)
        {
            var baseUri = new Uri(absolute, UriKind.Absolute);
            var relativeUri = new Uri(relative, UriKind.Relative);
            return new Uri(baseUri, relativeUri);
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes as 32 uppercase hex digits without dashes.
        /// </summary>
        public string Encrypt(string input)
        {
            var provider = new MD5CryptoServiceProvider();
            var bytes = Encoding.UTF8.GetBytes(input);
            bytes = provider.ComputeHash(bytes);
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        #endregion
    }
}
