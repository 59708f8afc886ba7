/*
 * Either trial or full; with default numbering trial is zero, so an unset value reads as trial.
 */
namespace zendeNex
{
    public enum operatingMode
    {
        trial,
        full,
    }
}
