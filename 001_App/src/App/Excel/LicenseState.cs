/*
 * Licence state helpers: a version string from the assembly, a purchase link built from plan ids,
 * a throttled recheck and a background sync that runs one at a time. ShouldRecheck checks at most
 * once every ten minutes. StartBackgroundSync uses an interlocked flag, waits twenty seconds,
 * checks the licence and clears the flag even when the check fails.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Text;
using Microsoft.Win32;

namespace App.Excel;

internal static partial class LicenseState
{
    internal const string LastSyncValueName = "LastSync";
    private static int _syncRunning;
    private static DateTimeOffset _lastCheck = DateTimeOffset.MinValue;

    public static string AppVersionText
    {
        get
        {
            Version? version = typeof(LicenseState).Assembly.GetName().Version;
            if (version == null)
            {
                return App.Text.StringPool.GetString18();
            }
            return string.Format(App.Text.StringPool.VersionFormat(), version.Major, version.Minor, version.Build);
        }
    }

    public static string PurchaseUrl
    {
        get
        {
            var plans = GetPlanIds().ToList();
            // With no plans the default link is used; otherwise the prefix is followed by the ids
            // joined with the separator.
            if (plans.Count == 0)
            {
                return App.Text.StringPool.DefaultPurchaseUrl();
            }
            return App.Text.StringPool.PurchaseUrlPrefix() + string.Join(App.Text.StringPool.PlanSeparator(), plans);
        }
    }

    public static bool ShouldRecheck()
    {
        // Within ten minutes of the last attempt the method returns false without checking; for
        // example, nine minutes later gives false.
        if (DateTimeOffset.UtcNow - _lastCheck < TimeSpan.FromMinutes(10))
        {
            return false;
        }
        // The time is recorded before the check, so a failing or throwing check still waits ten
        // minutes before the next attempt.
        _lastCheck = DateTimeOffset.UtcNow;
        return CheckLicense();
    }

    public static void StartBackgroundSync()
    {
        // Exchange sets the flag and returns its old value; 1 means a sync is already running.
        if (Interlocked.Exchange(ref _syncRunning, 1) == 1)
        {
            return;
        }

        Task.Run(async () =>
        {
            try
            {
                try
                {
                    // The delay and the check run on a thread-pool thread, not on Excel's main
                    // thread.
                    await Task.Delay(TimeSpan.FromSeconds(20)).ConfigureAwait(false);
                    CheckLicense();
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // Cleared in finally so a later call can start a new sync.
                Interlocked.Exchange(ref _syncRunning, 0);
            }
        });
    }

    private static void SaveLastSync()
    {
        try
        {
            using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(App.Text.StringPool.SettingsKeyPath()))
            {
                // Stored as Unix seconds in invariant-culture text; registry errors are ignored.
                key?.SetValue(App.Text.StringPool.LastSyncValue(),
                    DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture));
            }
        }
        catch (Exception)
        {
        }
    }
}
