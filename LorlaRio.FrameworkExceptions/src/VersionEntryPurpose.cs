using System;
using System.Diagnostics.CodeAnalysis;


namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Gives the purpose of an version list entry in the assembly attributes.
    /// </summary>
    [Flags]
    public enum VersionEntryPurpose
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Upgraded database.
        /// </summary>
        UpgradeDatabase = 0b_0_000_00_01,

        /// <summary>
        /// Upgraded runtime repository.
        /// </summary>
        UpgradeRuntimeRepository = 0b_0_000_00_10,

        /// <summary>
        /// Upgraded settings manager.
        /// </summary>
        SettingsManager = 0b_0_000_01_00,

        /// <summary>
        /// Upgraded application data entries.
        /// </summary>
        AppData = 0b_0_000_10_00,

        /// <summary>
        /// All available changes of the bit field.
        /// </summary>
        All = 0x7FFFFFFF,
    }
}
