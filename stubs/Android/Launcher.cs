// Stands in for Android starting the app: linked into the app project, it hands the app's assembly to
// the console phone of stubs/Android (Android.App.Host), which creates the MainLauncher activity.
namespace Android.App
{
    static class Launcher
    {
        static void Main()
        {
            Host.Main(typeof(Launcher).Assembly);
        }
    }
}
