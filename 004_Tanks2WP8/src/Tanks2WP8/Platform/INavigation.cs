/*
 * Platform navigation: read the launch parameter, and open a URL, the store review page or an
 * email draft.
 */
namespace Tanks2WP8.Platform
{
    public interface INavigation
    {
        string LaunchParameter { get; }

        void OpenUrl(string url);

        void OpenMarketplaceReviewPage();

        void NewEmail(string subject, string to, string body);
    }
}
