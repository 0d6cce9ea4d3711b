// Stand-in for the Microsoft.AppCenter package: the crash and analytics service, which sends nothing from here.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Whether <see cref="Start"/> was called.
        /// </summary>
        public static bool Configured { get; private set; }

        /// <summary>
        /// Records that the service started; there is nothing to send it.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
        }
    }
}
