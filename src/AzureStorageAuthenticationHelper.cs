/*
 * Builds the value of an Azure Storage Shared Key Authorization header. GetAuthorizationHeader
 * assembles a newline-separated string-to-sign from the verb, content length, MD5 and conditional
 * headers. It then appends the lines from GetCanonicalizedHeaders and the path from
 * GetCanonicalizedResource, and signs the whole string with HMAC-SHA256 keyed by the account key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Music
{
    public static class AzureStorageAuthenticationHelper
    {
        public static string GetAuthorizationHeader(string storageAccountName, string storageAccountKey, string url, string method, Dictionary<string, string> headers, long? contentLength, string ifModifiedSince = "", string ifMatch = "", string md5 = "")
        {
            bool isGetOrHead = method == "GET" || method == "HEAD";
            // Content length must be given exactly when the method is neither GET nor HEAD. For
            // example, GET with length 0 throws, and PUT with null throws. This throw sits outside
            // the try, so it reaches the caller.
            if (contentLength.HasValue == isGetOrHead)
            {
                throw new ArgumentException();
            }

            try
            {
                CultureInfo culture = CultureInfo.InvariantCulture;
                // The Content-Type and Date slots are always empty, so a request date can only
                // enter the signature through an x-ms- header.
                string stringToSign = string.Format(culture, "{0}\n\n\n{1}\n{2}\n\n\n{3}\n{4}\n\n\n\n{5}{6}",
                    method,
                    contentLength.HasValue ? contentLength.Value.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    md5,
                    ifModifiedSince,
                    ifMatch,
                    GetCanonicalizedHeaders(headers),
                    GetCanonicalizedResource(new Uri(url), storageAccountName));
                byte[] dataToMac = Encoding.UTF8.GetBytes(stringToSign);

                // The key must be valid base64. A bad key, a URL with a query or any other failure
                // in here is logged, and the method then returns an empty string instead of
                // throwing.
                using (HMACSHA256 hmac = new HMACSHA256(Convert.FromBase64String(storageAccountKey)))
                {
                    string signature = Convert.ToBase64String(hmac.ComputeHash(dataToMac));
                    return "SharedKey " + storageAccountName + ":" + signature;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            return string.Empty;
        }

        private static string GetCanonicalizedHeaders(Dictionary<string, string> headers)
        {
            StringBuilder sb = new StringBuilder();

            // Only headers prefixed x-ms- in any case are kept, sorted by key, and each is written
            // as "name:value\n". An empty dictionary yields an empty string.
            foreach (string key in headers.Keys.Where(k => k.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase)).OrderBy(k => k))
            {
                sb.Append(key.ToLowerInvariant());
                sb.Append(':');
                sb.Append(headers[key].Trim());
                sb.Append('\n');
            }

            return sb.ToString();
        }

        private static string GetCanonicalizedResource(Uri address, string storageAccountName)
        {
            // A query string is rejected rather than canonicalized.
            if (string.IsNullOrEmpty(address.Query) == false)
            {
                throw new ArgumentException();
            }

            StringBuilder sb = new StringBuilder("/");
            sb.Append(storageAccountName);
            sb.Append(address.AbsolutePath);

            return sb.ToString();
        }
    }
}
