// Stand-in for Plugin.StoreReview: opening the store's review page is recorded, for the phone to show.
namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        void OpenStoreReviewPage(string appId);
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new PhoneStoreReview();
    }

    public class PhoneStoreReview : IStoreReview
    {
        public string LastOpenedAppId { get; private set; }

        public void OpenStoreReviewPage(string appId) => LastOpenedAppId = appId;
    }
}
