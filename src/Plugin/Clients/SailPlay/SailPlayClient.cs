/*
 * Calls three SailPlay GET endpoints and deserializes each JSON reply into the requested model.
 * Every request also carries the token and store department id given at construction.
 */
using System.Net;
using System.Text;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Newtonsoft.Json;

namespace Clients.SailPlay
{
    public class SailPlayClient(string url, string token, string storeDepartmentId)
    {
        public UserData GetUserInfo(string phone = null, string cardNumber = null) =>
            Get<UserData>("users/info/", ("user_phone", phone), ("card_number", cardNumber));

        public UserData AddUser(string phone, RegistrationType registrationType) =>
            Get<UserData>("users/add/", ("user_phone", phone), ("registration_type", registrationType.ToString()));

        public Response CheckPromocode(string promocode, string phone) => Get<Response>("promocodes/check/", ("code", promocode), ("user_phone", phone));

        /// <summary>
        /// Null parameters are dropped, so a phone lookup sends no card_number. Values are escaped,
        /// e.g. "+7 999" becomes "%2B7%20999". The method is appended right after url, so url must
        /// end with a slash. Network and HTTP failures surface as WebException from DownloadString.
        /// </summary>
        private T Get<T>(string method, params (string, string)[] parameters) =>
            JsonConvert.DeserializeObject<T>(new WebClient { Encoding = Encoding.UTF8 }.DownloadString($"{url}{method}?" + string.Join("&",
                parameters.Concat(new[] { ("token", token), ("store_department_id", storeDepartmentId) })
                    .Where(parameter => parameter.Item2 != null)
                    .Select(parameter => $"{parameter.Item1}={Uri.EscapeDataString(parameter.Item2)}"))));
    }
}
