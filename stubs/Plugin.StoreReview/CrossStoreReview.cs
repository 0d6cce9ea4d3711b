// Stand-in for the Plugin.StoreReview package: opening the store's review page prints its app id.
using System;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        /// <summary>
        /// Prints <c>store review: appId</c>.
        /// </summary>
        public void OpenStoreReviewPage(string appId)
        {
            Console.WriteLine($"store review: {appId}");
        }
    }
}
