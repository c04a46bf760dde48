// Stands in for the BugSense crash-reporting client for Xamarin.Android (BugSense, BugSense.Model). Only
// the members the app calls. No report is sent: it is written to the console.
using System;
using Android.Content;
using BugSense.Model;

namespace BugSense.Model
{
    public class ExceptionManager
    {
    }
}

namespace BugSense
{
    public class BugSenseHandler
    {
        public static BugSenseHandler Instance { get; } = new BugSenseHandler();

        public string UserIdentifier { get; set; }

        public void InitAndStartSession(ExceptionManager exceptionManager, Context appContext, string apiKey)
        {
        }

        public void SendException(Exception exception)
        {
            Console.Error.WriteLine("BugSense report (user " + UserIdentifier + "): " + exception);
        }
    }
}
