using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace fullphat.libSnarlWin32
{
    /// <summary>
    /// A request as it is sent: the action in lower case, then its entries, as in
    /// "notify?title=Hello&amp;text=World". Keys and values are percent-encoded.
    /// </summary>
    public class Win32Request
    {
        public OrderedDictionary<string, string> Content { get; } = new OrderedDictionary<string, string>();

        private readonly string _raw;
        private readonly string _action;
        internal bool IsValid { get; }

        /// <summary>
        /// Reads a request from its text form. One whose action is not valid or whose entries are
        /// malformed (no '=', an empty key or a repeated key) is kept as given and never sent.
        /// </summary>
        public Win32Request(string raw)
        {
            _raw = raw;
            string[] parts = raw.Split('?', 2);
            _action = parts[0].ToLowerInvariant();
            IsValid = SnarlWin32.IsValidAction(parts[0].ToUpperInvariant());
            if (parts.Length == 2 && parts[1] != "")
            {
                foreach (string entry in parts[1].Split('&'))
                {
                    string[] pair = entry.Split('=', 2);
                    if (pair.Length != 2 || pair[0] == "" || !Content.TryAdd(Uri.UnescapeDataString(pair[0]), Uri.UnescapeDataString(pair[1])))
                    {
                        IsValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the hash type, a key hash and the fresh random salt it was made with; the key hash is
        /// the hash of the password followed by the salt's hex text. An unknown type adds nothing.
        /// </summary>
        public void SetAuthentication(HashAlgorithmName type, string password)
        {
            if (type.Name == null)
            {
                return;
            }

            string salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            byte[] key = CryptographicOperations.HashData(type, Encoding.UTF8.GetBytes(password + salt));
            Content["hash-type"] = type.Name;
            Content["key-hash"] = Convert.ToHexString(key);
            Content["salt"] = salt;
        }

        public override string ToString()
        {
            if (!IsValid)
            {
                return _raw;
            }
            if (Content.Count == 0)
            {
                return _action;
            }
            return _action + "?" + String.Join("&", Content.Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value)));
        }
    }
}
