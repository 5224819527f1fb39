/*
 * Guest phone and code from a scanned code; PhoneNumberNormalize keeps digits only, so "+7 999
 * 123-45-67" gives "79991234567", and null stays null.
 */
namespace Plugin.App.Models
{
    public class GuestInfo
    {
        public string PhoneNumber { get; set; }
        public string CodeNumber { get; set; }
        public string PhoneNumberNormalize => PhoneNumber == null ? null : new string(PhoneNumber.Where(char.IsDigit).ToArray());
    }
}
