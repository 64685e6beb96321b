// Stand-in for the Umeng analytics SDK (Umeng.Analytics): its server can't be reached from here, so
// each call prints one line with its arguments.
namespace Umeng
{
    public static class Analytics
    {
        public static void StartWithAppKeyAndChannelId(string appKey, string channelId)
        {
            System.Console.WriteLine("Umeng.Analytics.StartWithAppKeyAndChannelId(" + appKey + ", " + channelId + ")");
        }

        public static void onPause()
        {
            System.Console.WriteLine("Umeng.Analytics.onPause()");
        }

        public static void onResume()
        {
            System.Console.WriteLine("Umeng.Analytics.onResume()");
        }

        public static void onKillProcess()
        {
            System.Console.WriteLine("Umeng.Analytics.onKillProcess()");
        }
    }
}
