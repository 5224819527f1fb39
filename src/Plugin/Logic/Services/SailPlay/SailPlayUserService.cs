/*
 * SailPlay user lookups and registration, each run through one wrapper that turns a WebException
 * into a logged null result.
 */
using System.Net;
using Clients.SailPlay;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    public class SailPlayUserService(SailPlayClient client, IExternalDataService externalDataService, ILogger logger) : ISailPlayUserService
    {
        /// <summary>
        /// Only this call passes the order, so only a failed phone lookup marks the order offline.
        /// </summary>
        public UserData GetUserDataByPhone(string phone, IOrder order = null, bool isReplacingBirthday = false) =>
            Call(() => client.GetUserInfo(phone: phone), order);

        public UserData GetUserData(string code) => Call(() => client.GetUserInfo(cardNumber: code));

        /// <summary>
        /// Null both on a failed request and on a non-ok reply.
        /// </summary>
        public UserData CreateGuest(string phone, RegistrationType registrationType) =>
            Call(() => client.AddUser(phone, registrationType)) is { Status: ResponceStatus.ok } userData ? userData : null;

        private UserData Call(Func<UserData> request, IOrder order = null)
        {
            try
            {
                // Lookups return replies as is, so a not-found answer is a UserData with Status
                // error, not null.
                return request();
            }
            catch (WebException ex)
            {
                logger.Error(ex, "SailPlay недоступен");
                order?.SetOffline(externalDataService);
                return null;
            }
        }
    }
}
