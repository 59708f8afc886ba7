/*
 * Screen states of the app, numbered in steps of ten.
 */
namespace zendeNex
{
    public enum AppStates : short 
    {
        SplashScreen = 10,
        SelectType = 20,
        PhotoCapture = 30,
        SendTo = 40,
        EnterFax = 50,
        EnterEmail = 60,
    }
}
