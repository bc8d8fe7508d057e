/*
 * Exposes two read-only HTTP request timeouts, both 30000, held in private static fields with no
 * setters.
 */
namespace leash.core.network
{
    public static class HttpRequestConfig
    {
        private static int httpRequestTimeout = 30000;
        private static int httpRequestReadWriteTimeout = 30000;

        public static int HttpRequestTimeout
        {
            get { return httpRequestTimeout; }
        }

        public static int HttpRequestReadWriteTimeout
        {
            get { return httpRequestReadWriteTimeout; }
        }
    }
}
