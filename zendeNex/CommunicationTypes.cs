/*
 * Delivery channels, email or fax, stored as short values ten and twenty.
 */
namespace zendeNex
{
    public enum CommunicationTypes : short
    {
        Email = 10,
        Fax = 20,
    }
}
