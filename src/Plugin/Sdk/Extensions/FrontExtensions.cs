/*
 * Host API helpers: a logger tagged WithoutSentry, a progress message change that never throws,
 * and a client lookup by phone.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.Sdk.Extensions
{
    public static class FrontExtensions
    {
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);

        public static void SafeChangeProgressBarMessage(this IViewManager viewManager, string message, ILogger logger)
        {
            try
            {
                // Any exception is logged as a warning and swallowed, so the caller keeps going.
                viewManager.ChangeProgressBarMessage(message);
            }
            catch (Exception ex)
            {
                logger.Warning(ex, "Не удалось изменить сообщение индикатора: {Message}", message);
            }
        }

        /// <summary>
        /// An empty search gives null.
        /// </summary>
        public static IClient TryGetClientByPhone(this IOperationService operationService, string phone, ICredentials credentials) =>
            operationService.SearchClients(phone, credentials).FirstOrDefault();
    }
}
