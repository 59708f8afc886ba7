/*
 * Processing kinds as short values, with None as zero and three processed kinds.
 */
namespace zendeNex
{
    public enum ProcessingType : short
    {
        None = 0,
        Document = 1,
        Whiteboard = 2,
        BusinessCard = 3,
    }
}
