/*
 * Collects the file extension and matching file-dialog filter for each kind of file the
 * workstation handles: app config, song, setlist and five DMX lighting file types. Each filter
 * pairs display text with a wildcard pattern, separated by '|'.
 */
namespace BackingTrackWorkstation
{
    static class dorrivioBTWConstants
    {
        /// <summary>
        /// Each extension includes its leading dot, so it can be appended directly to a base file
        /// name.
        /// </summary>
        public const string AppConfigFileExt = ".cfg";
        /// <summary>
        /// The pattern after the bar repeats the extension above, so change both together.
        /// </summary>
        public const string AppConfigFileExtFilter = "App Config files (*.cfg)|*.cfg";
        public const string BTWSongFileExt = ".bts";
        public const string BTWSongFileExtFilter = "BTW Song files (*.bts)|*.bts";
        public const string BTWSetlistFileExt = ".bsl";
        public const string BTWSetlistFileExtFilter = "BTW Setlist files (*.bsl)|*.bsl";
        public const string DMXVenueSettingsFileExt = ".dvu";
        public const string DMXVenueSettingsFileExtFilter = "DMX Venue Settings files (*.dvu)|*.dvu";
        public const string DMXDeviceSettingsFileExt = ".dds";
        public const string DMXDeviceSettingsFileExtFilter = "DMX Device Settings files (*.dds)|*.dds";
        public const string DMXPresetFileExt = ".dps";
        public const string DMXPresetFileExtFilter = "DMX Device Preset files (*.dps)|*.dps";
        public const string DMXSceneFileExt = ".dsn";
        public const string DMXSceneFileExtFilter = "DMX Scene files (*.dsn)|*.dsn";
        public const string DMXSequenceFileExt = ".dsq";
        public const string DMXSequenceFileExtFilter = "DMX Sequence files (*.dsq)|*.dsq";

    }
}
