// Stand-in for the app store's entitlement service: nothing can be bought here, so it answers
// that no app is paid for.
namespace AppStore
{
    public static class EntitlementService
    {
        public static bool isEntitled(string appId)
        {
            return false;
        }
    }
}
