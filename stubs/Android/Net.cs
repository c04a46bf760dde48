// Stands in for Xamarin.Android's Android.Net: Uri and ConnectivityManager. Only the members the app calls.
namespace Android.Net
{
    public class Uri
    {
        private readonly string _uriString;

        private Uri(string uriString)
        {
            _uriString = uriString;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _uriString;
        }
    }

    /// <summary>
    /// The desktop host counts as connected; a server it cannot reach fails its calls as on a phone.
    /// </summary>
    public class ConnectivityManager
    {
        public NetworkInfo ActiveNetworkInfo
        {
            get { return new NetworkInfo(); }
        }
    }

    public class NetworkInfo
    {
        public bool IsConnected
        {
            get { return true; }
        }
    }
}
