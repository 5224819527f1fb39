/*
 * Plugin settings loaded from JSON: switches, the regex that UseScanRule applies to barcodes, and
 * the SailPlay connection values passed to the client.
 */
namespace Plugin.App.Models.Configs
{
    public class SailPlayPluginConfig
    {
        public bool PluginDisabled { get; set; }
        public bool AutoRegistrationEnabled { get; set; }
        public string ScanRule { get; set; }
        public string SailPlayUrl { get; set; }
        public string Token { get; set; }
        public string StoreDepartmentId { get; set; }
    }
}
