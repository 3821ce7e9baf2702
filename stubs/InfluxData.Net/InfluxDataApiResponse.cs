// Stand-in for the InfluxData.Net client library: the result of a write request.
using System.Net;

namespace InfluxData.Net.Common.Infrastructure
{
    public class InfluxDataApiResponse
    {
        public InfluxDataApiResponse(HttpStatusCode statusCode, string body)
        {
            StatusCode = statusCode;
            Body = body;
        }

        public HttpStatusCode StatusCode { get; }
        public string Body { get; }
        public bool Success => (int)StatusCode is >= 200 and < 300;
    }
}
