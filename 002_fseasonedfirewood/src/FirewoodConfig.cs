/*
 * Plain settings object that the mod system fills from its JSON config file; each property's
 * initializer is the value used when the file lacks that key or cannot be read.
 */
namespace fseasonedfirewood
{
    public class FirewoodConfig
    {
        public int PreparedFirewoodCuringHours { get; set; } = 96;

        public int SeasonedFirewoodBurnTemperature { get; set; } = 500;
        public int SeasonedFirewoodBurnDuration { get; set; } = 160;

        public int SeasonedToAgedCuringHours { get; set; } = 200;
        /// <summary>
        /// False drops the seasoned curing step altogether.
        /// </summary>
        public bool EnableSeasonedToAgedTransition { get; set; } = false;

        public int RawFirewoodBurnTemperature { get; set; } = 700;
        public int RawFirewoodBurnDuration { get; set; } = 24;
        public bool RawFirewoodCanStartFirepit { get; set; } = true;

        public bool RawFirewoodCanBeOvenFuel { get; set; } = true;

        public int AgedFirewoodBurnTemperature { get; set; } = 700;
        public int AgedFirewoodBurnDuration { get; set; } = 160;
    }
}
