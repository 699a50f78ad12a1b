/*
 * Holds fixed addresses and a read-only map from a product code to its display name;
 * GetProductNames returns the same shared instance on every call.
 */
using System.Collections.Generic;
using StringTables;

namespace Expiration
{
    public static class Endpoints
    {
        public const string LicenseServerUrl = "https://license.vendor.example";
        public const string BuyUrl = "https://vendor.example/buy";
        public static IReadOnlyDictionary<string, string> GetProductNames() => productNames;
        private static readonly IReadOnlyDictionary<string, string> productNames = new Dictionary<string, string> { [LazyStringTable.GetString82()] = LazyStringTable.GetString83() };
    }
}
