// Stands in for Google Mobile Ads (AdMob) for Xamarin.Android, Android.Gms.Ads: AdView, AdListener, AdSize
// and AdRequest. Only the members the app calls. No ad network is reached: no ad is served.
using Android.Content;
using Android.Views;

namespace Android.Gms.Ads
{
    public class AdListener
    {
        public virtual void OnAdLoaded()
        {
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdView : View
    {
        public AdView(Context context) : base(context)
        {
        }

        public string AdUnitId { get; set; }

        public AdSize AdSize { get; set; }

        public AdListener AdListener { get; set; }

        /// <summary>
        /// No ad comes back, so the listener is never told one has loaded.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
        }
    }
}
