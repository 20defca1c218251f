using System.Configuration;
using Evvavan.Model.Configuration;

namespace Evvavan.Properties
{
    /// <summary>
    /// The user's settings, kept by ApplicationSettingsBase in the user.config file; public because
    /// IApplicationConfigurator exposes it.
    /// </summary>
    public sealed partial class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// True until ApplicationConfigurator has upgraded the settings of a previous version.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get => (bool)this[nameof(UpgradeRequired)];
            set => this[nameof(UpgradeRequired)] = value;
        }

        /// <summary>
        /// May be null on first start; MainViewModel.Configuration then creates it.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public ApplicationConfiguration ApplicationConfiguration
        {
            get => (ApplicationConfiguration)this[nameof(ApplicationConfiguration)];
            set => this[nameof(ApplicationConfiguration)] = value;
        }

        [UserScopedSetting]
        public string UserName
        {
            get => (string)this[nameof(UserName)];
            set => this[nameof(UserName)] = value;
        }

        /// <summary>
        /// Made once by App on startup; remarks are matched to the user by it.
        /// </summary>
        [UserScopedSetting]
        public string UserId
        {
            get => (string)this[nameof(UserId)];
            set => this[nameof(UserId)] = value;
        }

        /// <summary>
        /// Stores project items as .ifczip instead of .xbim; keep false, the .ifczip path gives
        /// AddModelReference a temp file that OpenIfcFromDbLogic has already deleted.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CompressIfcs
        {
            get => (bool)this[nameof(CompressIfcs)];
            set => this[nameof(CompressIfcs)] = value;
        }
    }
}
