/*
 * Main-menu items that can be suppressed, stored as short values; from AppSelect upward each value
 * is a distinct power of two.
 */
namespace zendeNex
{
    public enum MainMenuSuppressTypes : short
    {
        None = 10,
        About = 20,
        Preferences = 30,
        UploadQueue = 40,
        AppSelect = 64,
        ExitApp = 128,
        All = 256,
        Files = 512,
        Search = 1024,
        DisableUpload_DeleteScans = 2048,
    }
}
