// Stand-in for the getYourNet.PostFinance payment-form library, which no package registry serves.
// Written from the plugin's calls only. ValidateRequest really checks the gateway's SHA signature;
// InitializePost begins with the library's licence check, which refuses every licence here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace getYourNet.PostFinance
{
    /// <summary>
    /// The parameters of a post to the gateway and, once InitializePost succeeds, the post data.
    /// </summary>
    public class EPaymentPostInfo
    {
        public string HashKey { get; set; }
        public NameValueCollection Parameters { get; } = new NameValueCollection();
        public List<KeyValuePair<string, string>> PostData { get; } = new List<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// The parameters of a gateway response; ValidateRequest reads OrderID and Status from them.
    /// </summary>
    public class EPaymentRequestInfo
    {
        public string HashKey { get; set; }
        public NameValueCollection Parameters { get; set; }
        public int OrderID { get; private set; }
        public string Status { get; private set; }

        internal void Read()
        {
            int orderId;
            OrderID = int.TryParse(Parameters["ORDERID"], out orderId) ? orderId : 0;
            Status = Parameters["STATUS"];
        }
    }

    public static class EPaymentUtilities
    {
        /// <summary>
        /// True when SHASIGN is the hex SHA digest (SHA-1, SHA-256 or SHA-512, told by its length)
        /// of every other parameter that has a value, sorted by upper-case name, each written as
        /// NAME=value followed by the pass phrase.
        /// </summary>
        public static bool ValidateRequest(EPaymentRequestInfo info)
        {
            info.Read();
            var sign = info.Parameters["SHASIGN"];
            if (string.IsNullOrEmpty(sign)) return false;
            var text = new StringBuilder();
            foreach (var key in info.Parameters.AllKeys.Where(k => k != null && !string.IsNullOrEmpty(info.Parameters[k]))
                .Select(k => k.ToUpperInvariant()).Where(k => k != "SHASIGN").OrderBy(k => k, StringComparer.Ordinal))
                text.Append(key + "=" + info.Parameters[key] + info.HashKey);
            HashAlgorithm sha = sign.Length == 128 ? SHA512.Create() : sign.Length == 64 ? (HashAlgorithm)SHA256.Create() : SHA1.Create();
            var digest = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())).Select(b => b.ToString("X2")));
            return string.Equals(digest, sign, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes the post data of a payment, after the library's licence check on "LicKey".
        /// </summary>
        public static bool InitializePost(EPaymentPostInfo info)
        {
            return LicenceValid(info.Parameters["LicKey"]);
        }

        // The maker's licence check cannot be had here: this stand-in refuses every licence, so
        // InitializePost returns false and makes no post data.
        private static bool LicenceValid(string licenceKey)
        {
            return false;
        }
    }
}
