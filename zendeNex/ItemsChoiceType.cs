/*
 * Lowercase email and fax choices, taking default values zero and one.
 */
namespace zendeNex
{
    public enum ItemsChoiceType
    {
        email,
        fax,
    }
}
