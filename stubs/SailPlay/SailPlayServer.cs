// Stand-in for the SailPlay HTTP API: users/info/, users/add/, else promocodes/check/, over guests and promo codes in memory.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace SailPlay
{
    public sealed class SailPlayServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        public SailPlayServer(string url)
        {
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Listen);
        }

        public List<Guest> Guests { get; } = new();
        public Dictionary<string, bool> Promocodes { get; } = new();

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                context.Response.Close(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Answer(context.Request.Url.AbsolutePath, context.Request.QueryString))), true);
            }
        }

        private object Answer(string path, NameValueCollection query)
        {
            // The stub never checks token or store_department_id, which the SailPlay API requires.
            var phone = Digits(query["user_phone"]);
            if (path.EndsWith("/users/info/"))
            {
                var guest = Guests.FirstOrDefault(g => phone != "" ? Digits(g.Phone) == phone : g.CardNumber == query["card_number"]);
                return guest == null ? Error(-4000, "User not found") : User(guest);
            }

            if (path.EndsWith("/users/add/"))
            {
                Guests.Add(new Guest { Id = Guests.Count + 1, Phone = query["user_phone"], RegistrationType = query["registration_type"] });
                return User(Guests.Last());
            }

            if (!Promocodes.TryGetValue(query["code"] ?? "", out var available))
                return Error(-5000, "Promocode not found");
            return available ? new { status = "ok" } : Error(-5001, "Promocode is not available");
        }

        private static object User(Guest guest) => new { status = "ok", id = guest.Id, phone = guest.Phone };

        private static object Error(int code, string message) => new { status = "error", status_code = code, message };

        private static string Digits(string phone) => new string((phone ?? "").Where(char.IsDigit).ToArray());

        public void Dispose() => _listener.Close();
    }

    public sealed class Guest
    {
        public long Id { get; set; }
        public string Phone { get; set; }
        public string CardNumber { get; set; }
        public string RegistrationType { get; set; }
    }
}
