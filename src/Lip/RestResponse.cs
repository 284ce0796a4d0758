/*
 * Wraps one REST reply: the raw JSON object, its State field and the whole body deserialized as T.
 * Parse builds the instance and, unless told to ignore errors, turns a failing State into an
 * exception through throwIfError.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lip
{
    public class RestResponse<T>
    {
        RestResponse()
        {
        }

        public string State { get; private set; }

        public JObject JsonObject { get; private set; }

        /// <summary>
        /// Filled from the whole body, so T mirrors the top-level JSON object.
        /// </summary>
        public T Content { get; set; }

        public string RequestUrl { get; private set; }

        public static RestResponse<T> Parse(string response, string url = null, bool ignoreError = false)
        {
            var res = new RestResponse<T> { RequestUrl = url };
            // A null or blank reply is not parsed, so State stays null and passes the check below.
            // Parse errors become RestParseErrorException, while the state check runs outside the
            // try, so its exceptions keep their own types.
            if (response != null)
            {
                try
                {
                    Util.Log($"Response {url} -> {response.Length} bytes");
                    if (!string.IsNullOrWhiteSpace(response))
                    {
                        res.JsonObject = JObject.Parse(response);
                        if (res.JsonObject != null)
                        {
                            // ToString of a string value gives the bare text without quotes, so
                            // State compares directly with the names below.
                            res.State = res.JsonObject["State"]?.ToString();
                            res.Content = res.JsonObject.ToObject<T>();
                        }
                    }
                }
                catch (System.Exception e)
                {
                    throw new RestParseErrorException(e.Message);
                }
            }
            if (!ignoreError)
            {
                // stateチェックをするためだけに這入っている
                res.throwIfError();
            }
            return res;
        }

        void throwIfError()
        {
            // Matching is case-sensitive. Example: {"State":"NoData"} throws RestNoDataException
            // with "State: NoData, URL: " and the request path, and an unlisted State such as Busy
            // falls to RestInvalidRequestException.
            switch (State)
            {
                case "OK":
                case "COMPLETE":
                case null:
                    return;
                case "NoAuth":
                    throw new RestUnauthorizedException($"State: {State}, URL: {RequestUrl}");
                case "NG":
                    throw new RestNGException($"State: {State}, URL: {RequestUrl}");
                case "NoData":
                    throw new RestNoDataException($"State: {State}, URL: {RequestUrl}");
                case "NoEvent":
                    throw new RestNoEventException($"State: {State}, URL: {RequestUrl}");
                case "NoContent":
                    throw new RestNoContentException($"State: {State}, URL: {RequestUrl}");
                case "Invalid":
                    throw new RestInvalidException($"State: {State}, URL: {RequestUrl}");
                default:
                    throw new RestInvalidRequestException($"State: {State}, URL: {RequestUrl}");
            }
        }
    }
}
