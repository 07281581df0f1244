/*
 * Client API status codes whose explicit values mirror HTTP numbers, so casting to int yields the
 * code.
 */
namespace Portal.Services
{
    public enum ClientApiResponseStatusCode
    {
        Ok = 200,
        BadRequest = 400,
        NotFound = 404,
        InternalError = 500,
        NotAvailable = 511, // https://en.wikipedia.org/wiki/List_of_HTTP_status_codes
        Timeout = 512
    }
}
