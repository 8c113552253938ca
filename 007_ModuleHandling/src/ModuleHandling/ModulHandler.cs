/*
 * Decides whether a module is licensed. Each public check first reports valid when the machine's
 * domain matches a fixed name, unless forcevalidation is set. Next it accepts a local
 * "<clientKey>.lic" file whose text equals KeyValidator's hash of the customer, service and
 * program numbers. Otherwise it calls the web license service, sending the keys as request
 * headers, and deserializes the JSON reply into LicenseResult. A null return means the service
 * answered with a non-success status; in IsUserLicenseValid it also covers any exception.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Http.Headers;
using System.Text;

namespace ModuleHandling
{
    public class ModulHandler
    {
        private const string WebApiEndpoint = "https://modulelicenseservice.valdafen.example";

        /// <summary>
        /// Returns valid without a network call when the domain or the license file check passes;
        /// an exception during the request becomes IsValid=false with its message in Data.
        /// </summary>
        public static LicenseResult IsLicenseValid(string apikey, string clientKey, string clientSecret, string customer, int serviceno, int programcode, bool forcevalidation, string version)
        {
            if (IsValdafenDomain(forcevalidation))
            {
                return new LicenseResult() { IsValid = true, Data = "License is valid on Valdafen Domain" };
            }

            // Existence is tested under the application base directory, while IsLicenseFileCorrect
            // tests and reads the file by its relative name, resolved against the current
            // directory.
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{clientKey}.lic")))
            {
                if (IsLicenseFileCorrect(clientKey, customer, serviceno, programcode))
                {
                    return new LicenseResult() { IsValid = true };
                }
            }

            try
            {
                var httpcontent = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                httpcontent.Headers.Add("api-key", apikey);
                httpcontent.Headers.Add("ClientKey", clientKey);
                httpcontent.Headers.Add("ClientSecret", clientSecret);
                Uri proUrl = new Uri($"{WebApiEndpoint}/License/V2/IsValid?customerno={customer}&serviceno={serviceno}&programcode={programcode}&version={version}");

                var client = new HttpClient();
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Add("api-key", apikey);
                client.DefaultRequestHeaders.Add("ClientKey", clientKey);
                client.DefaultRequestHeaders.Add("ClientSecret", clientSecret);
                // SecurityProtocol is a process-wide setting, so it also applies to every later
                // ServicePointManager-based connection in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // .Result blocks the calling thread until the response arrives; a failed request
                // surfaces as an AggregateException, which the catch below turns into a result.
                System.Net.Http.HttpResponseMessage response = client.GetAsync(proUrl).Result;

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    // Json.NET matches reply properties to LicenseResult names without regard to
                    // case by default; missing fields keep their default values.
                    LicenseResult result = JsonConvert.DeserializeObject<LicenseResult>(responseContent);
                    return result;
                }
            }
            catch (Exception ex)
            {
                return new LicenseResult() { IsValid = false, Data = $"Exception: {ex.Message}" };
            }

            // Reached only when the service answers with a non-success status code.
            return null;
        }

        /// <summary>
        /// Same flow as IsLicenseValid, but against the external-key endpoint with the external key
        /// and secret in the query, and the file is looked up by its relative name.
        /// </summary>
        public static LicenseResult IsLicenseExternalKeyValid(string apikey, string clientKey, string clientSecret, string customer, int serviceno, int programcode, bool forcevalidation, string externalKey, string externalSecret)
        {
            if (IsValdafenDomain(forcevalidation))
            {
                return new LicenseResult() { IsValid = true, Data = "License is valid on Valdafen Domain" };
            }

            if (File.Exists($"{clientKey}.lic"))
            {
                if (IsLicenseFileCorrect(clientKey, customer, serviceno, programcode))
                {
                    return new LicenseResult() { IsValid = true };
                }
            }

            try
            {
                var httpcontent = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                httpcontent.Headers.Add("api-key", apikey);
                httpcontent.Headers.Add("ClientKey", clientKey);
                httpcontent.Headers.Add("ClientSecret", clientSecret);

                Uri proUrl = new Uri($"{WebApiEndpoint}/License/IsKeyValid?customerno={customer}&serviceno={serviceno}&programcode={programcode}&ExternalKey={externalKey}&ExternalSecret={externalSecret}");

                var client = new HttpClient();
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Add("api-key", apikey);
                client.DefaultRequestHeaders.Add("ClientKey", clientKey);
                client.DefaultRequestHeaders.Add("ClientSecret", clientSecret);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                System.Net.Http.HttpResponseMessage response = client.GetAsync(proUrl).Result;

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    LicenseResult result = JsonConvert.DeserializeObject<LicenseResult>(responseContent);
                    return result;
                }
            }
            catch (Exception ex)
            {
                return new LicenseResult() { IsValid = false, Data = $"Exception: {ex.Message}" };
            }

            return null;
        }

        /// <summary>
        /// forcevalidation turns off the domain shortcut, so every check then goes on to the file
        /// or the service. A machine outside a domain reports empty text and gets false.
        /// </summary>
        public static bool IsValdafenDomain(bool forcevalidation)
        {
            if(forcevalidation)
                return false;

            var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            // Lowercasing with the invariant culture makes the comparison ignore case without
            // depending on the user's locale.
            return domain.ToLower(CultureInfo.InvariantCulture).Equals("ad.valdafen.example");
        }

        /// <summary>
        /// Unlike the other two checks, this one does not set the TLS protocol and swallows every
        /// exception, returning null both for failures and for non-success replies.
        /// </summary>
        public static LicenseResult IsUserLicenseValid(string apikey, string clientKey, string clientSecret, string customer, int serviceno, int programcode, string userid, string unitinfo, string additional, bool forcevalidation)
        {
            if (IsValdafenDomain(forcevalidation))
            {
                return new LicenseResult() { IsValid = true, Data = "License is valid on Valdafen Domain" };
            }

            if (File.Exists($"{clientKey}.lic"))
            {
                if (IsLicenseFileCorrect(clientKey, customer, serviceno, programcode))
                {
                    return new LicenseResult() { IsValid = true };
                }
            }

            try
            {
                var httpcontent = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                httpcontent.Headers.Add("api-key", apikey);
                httpcontent.Headers.Add("ClientKey", clientKey);
                httpcontent.Headers.Add("ClientSecret", clientSecret);

                
                Uri proUrl = new Uri($"{WebApiEndpoint}/License/IsUserValid?customerno={customer}&serviceno={serviceno}&programcode={programcode}&userId={userid}&unitinfo={unitinfo}&additional={additional}");
                var client = new HttpClient();
                client.DefaultRequestHeaders.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                client.DefaultRequestHeaders.Add("api-key", apikey);
                client.DefaultRequestHeaders.Add("ClientKey", clientKey);
                client.DefaultRequestHeaders.Add("ClientSecret", clientSecret);

                System.Net.Http.HttpResponseMessage response = client.GetAsync(proUrl).Result;

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    LicenseResult result = JsonConvert.DeserializeObject<LicenseResult>(responseContent);
                    return result;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Valid only when the whole file text equals the hash exactly, so extra whitespace such as
        /// a trailing newline, or uppercase hex, makes it fail. Example: customer "1001", serviceno
        /// 5 and programcode 7 are hashed as "1001", "5" and "7", and then their joined digests are
        /// hashed.
        /// </summary>
        private static bool IsLicenseFileCorrect(string clientKey, string customer, int serviceno, int programcode)
        {
            if (File.Exists($"{clientKey}.lic"))
            {
                //Check EncryptedKey
                string encryptedKey;
                using (StreamReader sr = new StreamReader($"{clientKey}.lic"))
                {
                    encryptedKey = sr.ReadToEnd();
                }

                string validationKey = KeyValidator.EnCryptString(customer, serviceno.ToString(), programcode.ToString());
                return validationKey.Equals(encryptedKey);
            }
            return false;
        }
    }
}
