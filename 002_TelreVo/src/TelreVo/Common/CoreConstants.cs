/*
 * Holds the HTTP GET and POST method names as shared string constants.
 */
namespace TelreVo.Common
{
    public static class CoreConstants
    {
        public const string HTTP_REQUEST_METHOD_GET = "GET";
        public const string HTTP_REQUEST_METHOD_POST = "POST";
    }
}
