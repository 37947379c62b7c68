/*
 * Checks how HttpResponse turns a response message, an HttpRequestException, or neither into the
 * suite's IResponse answers: success, status code, body, content type, and error.
 */
using Speedtest.SharedSuite;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

public class HttpResponseTests {
    [Fact]
    public void okResponseGivesBodyTypeAndEmptyError() {
        var message = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("hello", Encoding.UTF8, "text/plain") };
        var r = new HttpResponse(message, null);
        Assert.True(r.success());
        Assert.Equal(200, r.responseCode());
        Assert.Equal("hello", r.contentText());
        // StringContent given an encoding and a media type sets the full header, so contentType
        // returns "text/plain; charset=utf-8" rather than "text/plain".
        Assert.Equal("text/plain; charset=utf-8", r.contentType());
        Assert.Equal(0, r.error().code);
        Assert.Null(r.error().description);
    }

    [Fact]
    public void failingStatusWinsOverException() {
        var message = new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = "Not Found" };
        // Both a 404 response and an exception are passed, and the expected code and description
        // come from the response, not from "refused".
        var r = new HttpResponse(message, new HttpRequestException("refused"));
        Assert.False(r.success());
        Assert.Equal(404, r.responseCode());
        Assert.Equal(404, r.error().code);
        Assert.Equal("Not Found", r.error().description);
    }

    [Fact]
    public void exceptionOrNothingGivesMinusOne() {
        var r = new HttpResponse(null, new HttpRequestException("refused"));
        Assert.False(r.success());
        Assert.Equal(-1, r.responseCode());
        Assert.Equal("", r.contentText());
        Assert.Equal("", r.contentType());
        Assert.Equal(-1, r.error().code);
        Assert.Equal("refused", r.error().description);

        // With neither a response nor an exception, the status is still -1, but the error stays
        // empty with code 0 and a null description.
        var none = new HttpResponse(null, null);
        Assert.Equal(-1, none.responseCode());
        Assert.Equal(0, none.error().code);
        Assert.Null(none.error().description);
    }
}
