// Stand-in for the Microsoft.AppCenter.Analytics package: the analytics service, named when the app starts.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
