/*
 * Keeps the user's small preferences (switches, chosen colors) as DWORD values under the add-in's
 * key in HKEY_CURRENT_USER, as LicenseState keeps its sync time. A value that is missing or cannot
 * be read gives the caller's default, and registry errors are ignored.
 */
namespace App.Widgets;

using System;
using Microsoft.Win32;
using App.Text;

internal static class UserSettings
{
    public static bool ReadBool(string key, bool defaultValue) => ReadInt(key, defaultValue ? 1 : 0) != 0;

    public static void WriteBool(string key, bool value) => WriteInt(key, value ? 1 : 0);

    public static int ReadInt(string key, int defaultValue)
    {
        try
        {
            using var settings = Registry.CurrentUser.OpenSubKey(StringPool.SettingsKeyPath());
            return settings?.GetValue(key) is int value ? value : defaultValue;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static void WriteInt(string key, int value)
    {
        try
        {
            using var settings = Registry.CurrentUser.CreateSubKey(StringPool.SettingsKeyPath());
            settings?.SetValue(key, value, RegistryValueKind.DWord);
        }
        catch (Exception)
        {
        }
    }
}
