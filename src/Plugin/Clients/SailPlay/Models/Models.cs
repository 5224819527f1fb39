/*
 * SailPlay JSON reply shapes: every reply has a status and a status_code, and user replies add id
 * and phone.
 */
using Clients.SailPlay.Enums;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class Response
    {
        public ResponceStatus Status { get; set; }

        [JsonProperty("status_code")]
        public int StatusCode { get; set; }
    }

    public class UserData : Response
    {
        public long Id { get; set; }
        public string Phone { get; set; }
    }
}
