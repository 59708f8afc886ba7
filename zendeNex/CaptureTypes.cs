/*
 * Capture kinds, document or whiteboard, stored as short values one and two.
 */
namespace zendeNex
{
    public enum CaptureTypes : short
    {
        Document = 1,
        Whiteboard = 2,
    }

}
