// Stands in for Android.Util.Log: the debug line goes to the console.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.WriteLine($"D/{tag}: {msg}");
            return 0;
        }
    }
}
