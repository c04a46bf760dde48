using Android.Content;
using Android.Net;
using Tanks2WP8.Platform;

namespace Tanks2WP8.Android
{
    public class AndroidNetworking : INetworking
    {
        /// <summary>
        /// Asked before every network call, so it is read from the system each time.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                var connectivity = (ConnectivityManager)((Context)Activity1.Instance).GetSystemService(Context.ConnectivityService);
                var network = connectivity.ActiveNetworkInfo;
                return network != null && network.IsConnected;
            }
        }
    }
}
