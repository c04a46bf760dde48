// Stands in for Xamarin.Android's Android.Util (Log, ComplexUnitType) and Android.Text (InputTypes).
// Only the members the app calls. Log writes logcat-style lines to the console.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static void Verbose(string tag, string msg)
        {
            Write("V", tag, msg);
        }

        public static void Info(string tag, string msg)
        {
            Write("I", tag, msg);
        }

        public static void Warn(string tag, string msg)
        {
            Write("W", tag, msg);
        }

        public static void Error(string tag, string msg)
        {
            Write("E", tag, msg);
        }

        private static void Write(string level, string tag, string msg)
        {
            Console.Error.WriteLine(level + "/" + tag + ": " + msg);
        }
    }

    public enum ComplexUnitType
    {
        Px = 0
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        TextVariationEmailAddress = 32
    }
}
