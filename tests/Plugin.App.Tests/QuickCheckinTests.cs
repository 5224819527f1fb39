/*
 * xUnit tests of the whole plugin against the SailPlay stub and FrontHost. Each test gets a fresh
 * server on port 5080 with guests 1 and 2 and promo codes WELCOME (available) and SUMMER (not),
 * plus a new plugin and order 1. xUnit runs one class's tests one at a time, which the fixed port
 * and the static PluginContext need; Dispose frees the port.
 */
using System.Text;
using Resto.Front.Api;
using SailPlay;
using Xunit;

namespace Plugin.App.Tests
{
    public sealed class QuickCheckinTests : IDisposable
    {
        private const string GuestQr = "oneprice:{'guestInfo':{'phoneNumber':'+7 999 123-45-67'},'promocode':'WELCOME'}";
        private readonly SailPlayServer _server = new("http://127.0.0.1:5080/");
        private readonly FrontHost _front = new();
        private readonly SailPlayPlugin _plugin;
        private readonly Order _order;

        public QuickCheckinTests()
        {
            _server.Guests.Add(new Guest { Id = 1, Phone = "79991234567" });
            _server.Guests.Add(new Guest { Id = 2, Phone = "79997654321", CardNumber = "1000200030" });
            _server.Promocodes["WELCOME"] = true;
            _server.Promocodes["SUMMER"] = false;
            PluginContext.Operations = _front;
            PluginContext.Notifications = _front;
            _plugin = new SailPlayPlugin();
            _order = _front.CreateOrder(1);
        }

        public void Dispose()
        {
            _plugin.Dispose();
            _server.Dispose();
        }

        [Fact]
        public void KnownGuestWithPromocodeIsCheckedIn()
        {
            Assert.True(_front.Scan(GuestQr, _order));
            // The expected digits are guest 1's phone as the server stores and echoes it, not the
            // scanned text.
            Assert.Equal("79991234567", _order.Client.Phones[0].PhoneValue);
            Assert.Equal("1 Phone WELCOME", Data("UserId", "CheckInType", "Promocode"));
        }

        [Fact]
        public void CardGuestIsCheckedIn()
        {
            // With no phone, the server's digit string is empty, so it matches on card_number and
            // finds guest 2.
            Assert.True(_front.Scan("oneprice:{'guestInfo':{'codeNumber':'1000200030'}}", _order));
            Assert.Equal("2 Card", Data("UserId", "CheckInType"));
        }

        [Fact]
        public void UnknownPhoneIsRegistered()
        {
            Assert.True(_front.Scan("oneprice:{'guestInfo':{'phoneNumber':'+7 900 555-00-11'}}", _order));
            // The server gives a new guest Id Guests.Count + 1, i.e. 3 after the two seeded ones.
            Assert.Equal("3", Data("UserId"));
        }

        [Fact]
        public void PromocodeOnlyQrIsCheckedInSailPlay()
        {
            Assert.True(_front.Scan("oneprice:{'promocode':'WELCOME'}", _order));
            // A repeated WELCOME is still handled but adds no second message; NOPE gets -5000 and
            // SUMMER gets -5001.
            Assert.True(_front.Scan("oneprice:{'promocode':'WELCOME'}", _order));
            Assert.False(_front.Scan("oneprice:{'promocode':'NOPE'}", _order));
            Assert.False(_front.Scan("oneprice:{'promocode':'SUMMER'}", _order));
            Assert.Equal(new[] { "Промокод WELCOME применён", "Ошибка добавления промокода: Промокод не был найден.",
                "Ошибка добавления промокода: Промокод не доступен." }, _front.Messages);
        }

        [Fact]
        public void SailPlayDownPutsIikoClientOnOfflineOrder()
        {
            _server.Dispose();
            Assert.True(_front.Scan(GuestQr, _order));
            // The closed listener makes the lookup fail, and the client is expected to keep the
            // phone as scanned.
            Assert.Equal("+7 999 123-45-67", _order.Client.Phones[0].PhoneValue);
            Assert.Equal("True", Data("IsOffline"));
        }

        [Fact]
        public void LoyaltyCheckInAnswersIikoClientByQrAndByPhone()
        {
            var client = CheckIn(GuestQr);
            // A Guid in its 36-character default form, serialized as a JSON string with two
            // quotes.
            Assert.Equal(36 + 2, client.Length);
            Assert.Equal(client, CheckIn(GuestQr));
            Assert.Equal(client, CheckIn("+7 999 123-45-67"));
            Assert.Equal("null", CheckIn("+7 911 000-00-02"));
            Assert.Equal("False", Data("CheckInByHand"));
        }

        [Fact]
        public void PlainBarcodeIsNotHandled()
        {
            Assert.False(_front.Scan("4600000000001", _order));
            // This passes the prefix test but is broken JSON; only this scan is expected to yield
            // a message.
            Assert.False(_front.Scan("oneprice:{", _order));
            Assert.Equal("Отсканирован некорректный qr-код", Assert.Single(_front.Messages));
        }

        private string Data(params string[] keys) => string.Join(" ", Array.ConvertAll(keys, key => _order.ExternalData["SailPlay." + key]));

        /// <summary>
        /// The value is inserted unescaped, which works here because the test values contain no
        /// double quotes.
        /// </summary>
        private string CheckIn(string value) => Encoding.UTF8.GetString(_front.CallExternalOperation("YandexQuickPay", "LoyaltyCheckIn",
            Encoding.UTF8.GetBytes($"{{\"LoyaltyValue\":\"{value}\",\"OrderId\":\"{_order.Id}\"}}")));
    }
}
