/*
 * Kinds of page that can be visited; Unknown is the zero default.
 */
namespace LuggageBox.BasicStructure.Enums
{
    public enum VisitPageEnum
    {
        Unknown,
        Manufacturer,
        Admin,
        Courier,
        Client,
        Server,
        MobileService,
        MobileCourier,
    }
}
