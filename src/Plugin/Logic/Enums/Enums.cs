/*
 * How a guest was identified, and the outcomes of a promo code check.
 */
namespace Plugin.App.Enums
{
    public enum CheckInType
    {
        Phone,
        Card
    }

    public enum PromocodeStatus
    {
        Success,
        NotFound,
        NotAvailable,
        Error
    }
}
