/*
 * Wraps the outcome of an HTTP request, either an HttpResponseMessage or the HttpRequestException
 * thrown instead, behind the IResponse interface. Each accessor first checks whether a response
 * exists and falls back to false, -1 or an empty string when it does not.
 */
using Speedtest.SharedSuite.Generated;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Speedtest.SharedSuite
{
    class HttpResponse : IResponse {
        private HttpResponseMessage response;
        private HttpRequestException exception;

        public HttpResponse(HttpResponseMessage response, HttpRequestException e)
        {
            this.response = response;
            this.exception = e;
        }

        public override bool success()
        {
            return response != null && response.IsSuccessStatusCode;
        }

        public override int responseCode()
        {
            // The -1 value marks a request that produced no response, so callers can tell it apart
            // from any real status code.
            return response != null ? (int)response.StatusCode : -1;
        }

        public override string contentText()
        {
            if (response == null || response.Content == null) {
                return "";
            }

            try {
                // Reading .Result blocks until the body has been read, and any failure during the
                // read, including one wrapped in an AggregateException, becomes an empty string.
                return response.Content.ReadAsStringAsync().Result;
            } catch(Exception) {
                return "";
            }
        }

        public override string contentType()
        {
            if (response == null || response.Content == null || response.Content.Headers == null) {
                return "";
            }

            IEnumerable<string> values;
            if (!response.Content.Headers.TryGetValues("Content-Type", out values)) {
                return "";
            }
            // Only the first Content-Type value is returned, and FirstOrDefault gives null if the
            // header exists but has no values.
            return values.FirstOrDefault();
        }

        public override Error error() {
            // A non-success status takes priority even when an exception was also passed in; an
            // exception alone gives code -1, and neither case gives a default Error.
            if(response != null && !response.IsSuccessStatusCode) {
                return new Error((int)response.StatusCode, response.ReasonPhrase);
            }else if(exception != null) {
                return new Error(-1, exception.Message);
            }
            return new Error();
        }
    }
}
