/*
 * Declares one operation that shows an interstitial ad.
 */
namespace Natija
{
    public interface IAdInterstitial
    {
        void ShowAd();
    }
}
