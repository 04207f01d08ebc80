/*
 * Gives access to the current and default Settings, whether they loaded and when they last
 * changed, plus calls to refresh them or drop their cache.
 */
using System;
using ElteLix.PrintAgent.Contracts.AgentSettings;

namespace ElteLix.PrintAgent
{
    public interface ISettingsManager
    {
        string GetSettings(SettingsManager.SettingType settingType);

        void RefreshSettings();

        void InvalidateSettingsCache();

        Settings Settings { get; }

        bool SettingsLoaded { get; }

        /// <summary>
        /// Nullable, so null means no update time is set.
        /// </summary>
        DateTime? SettingsUpdatedTime { get; }

        Settings DefaultSettings { get; }

    }
}
