/*
 * Lowercase feature names whose values default to zero through three in order.
 */
namespace zendeNex
{
    public enum feature
    {
        signup,
        whiteboard,
        document,
        businessCard,
    }
}
