/*
 * Extension helpers that cut a scanned barcode down with the configured regex and keep SailPlay
 * flags in order external data as strings.
 */
using System.Text.RegularExpressions;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Extensions
{
    public static class ScanRuleExtensions
    {
        /// <summary>
        /// With no rule, or no match, the barcode comes back unchanged; otherwise only the first
        /// match is kept, e.g. rule \d+ turns "ab123cd" into "123".
        /// </summary>
        public static string UseScanRule(this string barcode, SailPlayPluginConfig config) =>
            !string.IsNullOrEmpty(config.ScanRule) && Regex.Match(barcode, config.ScanRule) is { Success: true } match ? match.Value : barcode;
    }

    public static class OrderExtensions
    {
        /// <summary>
        /// Only a stored "True" counts; null or any other text gives false.
        /// </summary>
        public static bool IsOffline(this IOrder order, IExternalDataService externalDataService) =>
            externalDataService.Get(order, "SailPlay.IsOffline") == bool.TrueString;

        public static void SetOffline(this IOrder order, IExternalDataService externalDataService) =>
            externalDataService.Set(order, "SailPlay.IsOffline", bool.TrueString);

        public static void SetCheckInByHand(this IOrder order, bool value, IExternalDataService externalDataService, ILogger logger)
        {
            externalDataService.Set(order, "SailPlay.CheckInByHand", value.ToString());
            logger.Debug("Заказ №{Number}: отметка вручную {Value}", order.Number, value);
        }
    }
}
