/*
 * Maps plan codes to display names and module lists and back again, comparing against table
 * strings rather than the constants declared here.
 */
using System;
using StringTables;

namespace Expiration
{
    public static class LicensePlans
    {
        public const string BasePlan = "base";
        public const string AosrPlan = "aosr";
        public const string BothPlan = "both";
        public const string TrialPlan = "trial";

        public static readonly string[] AllPlans = { LazyStringTable.GetString75(), LazyStringTable.GetString76() };

        /// <summary>
        /// Only the two codes in AllPlans are renamed; any other value, null included, comes back
        /// unchanged.
        /// </summary>
        public static string Normalize(string h) => h == (LazyStringTable.GetString75()) ? LazyStringTable.GetString77() : h == (LazyStringTable.GetString76()) ? LazyStringTable.GetString78() : h;

        public static string ToDisplayName(string h)
        {
            if (((((h)==LazyStringTable.GetString75())) || (((h)==LazyStringTable.GetString76()))))
                return Normalize(h);
            if (h == (LazyStringTable.GetString79())) return LazyStringTable.GetString80();
            if (h == (LazyStringTable.GetString50())) return LazyStringTable.GetString81();
            return h;
        }

        /// <summary>
        /// Unknown or null codes fall back to the single module GetString75, while GetString79 and
        /// GetString50 both get both modules.
        /// </summary>
        public static string[] GetModules(string h)
        {
            if (h == LazyStringTable.GetString76()) return new[] { LazyStringTable.GetString76() };
            return h == (LazyStringTable.GetString79()) || h == LazyStringTable.GetString50()
                ? new[] { LazyStringTable.GetString75(), LazyStringTable.GetString76() }
                : new[] { LazyStringTable.GetString75() };
        }

        public static bool IsKnownPlan(string h) => h == (LazyStringTable.GetString75()) || h == (LazyStringTable.GetString76()) || h == (LazyStringTable.GetString79());

        /// <summary>
        /// Inverse of GetModules: both modules give GetString79, only GetString76 gives
        /// GetString76, and anything else, including an empty array, gives GetString75. A null
        /// array throws. GetModules(GetString50) resolves back to GetString79.
        /// </summary>
        public static string ResolvePlan(string[] h)
        {
            return Array.IndexOf(h, LazyStringTable.GetString75()) >= 0 && Array.IndexOf(h, LazyStringTable.GetString76()) >= 0 ? (LazyStringTable.GetString79()) : (Array.IndexOf(h, LazyStringTable.GetString76()) < 0 ? LazyStringTable.GetString75() : LazyStringTable.GetString76());
        }
    }
}
