/*
 * Loads a config object from a URI, and shows dialogs as host warnings.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;

namespace Plugin.Sdk.Services
{
    public class RemoteConfigurationService<T>(Uri address) where T : class, new()
    {
        private T _configuration;

        /// <summary>
        /// Downloads once and caches the result; a JSON null leaves the field null, so the next
        /// call downloads again.
        /// </summary>
        public T Get() => _configuration ??= JsonConvert.DeserializeObject<T>(new WebClient { Encoding = Encoding.UTF8 }.DownloadString(address));
    }

    public class DialogService(IOperationService operationService) : IDialogService
    {
        public void ShowNotification(string title, string message, string buttonText) => operationService.AddWarningMessage($"{title}: {message}");
    }
}
