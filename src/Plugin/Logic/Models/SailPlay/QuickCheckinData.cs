/*
 * Decoded QR content: a guest counts as present when phone or code is non-empty, so a null
 * GuestInfo means no guest.
 */
namespace Plugin.App.Models.SailPlay
{
    public class QuickCheckinData
    {
        public GuestInfo GuestInfo { get; set; }
        public string Promocode { get; set; }

        public bool HasGuest() => !string.IsNullOrEmpty(GuestInfo?.PhoneNumber) || !string.IsNullOrEmpty(GuestInfo?.CodeNumber);

        public bool HasPromocode() => !string.IsNullOrEmpty(Promocode);
    }
}
