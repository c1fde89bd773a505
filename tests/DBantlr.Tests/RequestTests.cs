/*
 * Tests run each library call inside a live request: Probe sends a GET, or a multipart POST when
 * an upload is given, to the probe page with the call named in the query string. The answer is
 * read from the first bracketed text at the start of the body, or becomes "302 " plus the Location
 * header when the page redirects. Automatic redirects and cookies are turned off so redirects and
 * Set-Cookie headers stay visible, and the last response is kept for the cookie checks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace DBantlr.Tests
{
    // The library calls that need a request, through the probe page the fixture puts in the running site.
    [Collection("site")]
    public class RequestTests
    {
        readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        HttpResponseMessage last;

        public RequestTests()
        {
            CallerData.Create();
        }

        string Probe(string query, HttpContent upload = null, string cookie = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(upload == null ? HttpMethod.Get : HttpMethod.Post, SiteFixture.Url + "LibraryProbe.aspx?" + query) { Content = upload };
            // Cookies are off in the handler, so a session cookie can only be sent by adding the
            // header by hand.
            if (cookie != null) request.Headers.Add("Cookie", cookie);
            HttpResponseMessage response = last = client.SendAsync(request).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            // The lazy match stops at the first closing bracket, and Singleline lets the answer
            // span lines, as the error log does; with no match the result is an empty string.
            return response.StatusCode == HttpStatusCode.Found ? "302 " + response.Headers.Location : Regex.Match(body, @"^\[(.*?)\]", RegexOptions.Singleline).Groups[1].Value;
        }

        static HttpContent File(string name, byte[] content)
        {
            // An empty __EVENTTARGET field goes with the file so the page reads the POST as a
            // postback; the file part's header is written by hand so the name reaches the server
            // exactly as given, spaces included.
            MultipartFormDataContent form = new MultipartFormDataContent { { new StringContent(""), "__EVENTTARGET" } };
            ByteArrayContent file = new ByteArrayContent(content);
            file.Headers.Add("Content-Disposition", "form-data; name=\"Upload\"; filename=\"" + name + "\"");
            form.Add(file);
            return form;
        }

        [Fact]
        public void GridsBindFromAProcedureAndFromAParameterizedQuery()
        {
            Assert.Equal("3 Blue 1 Green", Probe("call=grids"));
        }

        [Fact]
        public void EncodeAndDecodeRoundTripThroughUrlSafeBase64()
        {
            Assert.Equal("dXNlcjo0Mj8%3d user:42? True True", Probe("call=encode&text=user%3a42%3f"));
        }

        void CookieExpired()
        {
            // An emptied cookie value carrying an expires attribute is how the response clears the
            // session cookie.
            Assert.Contains(last.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith("EltaVan=;") && cookie.Contains("expires="));
        }

        [Fact]
        public void SessionResetsRedirectToTheLogoutAndLoginPagesAndExpireTheCookie()
        {
            Assert.Equal("302 /Contents/logout.aspx", Probe("call=sessionreset"));
            CookieExpired();
            // The trailing encoded space in opt is gone from the redirect, so the option is
            // trimmed before it is used.
            Assert.Equal("302 /Contents/logout.aspx?opt=timeout", Probe("call=sessionreset-opt&opt=timeout%20"));
            CookieExpired();
            Assert.Equal("302 /Contents/Login.aspx", Probe("call=connection-sessionreset"));
            CookieExpired();
        }

        [Fact]
        public void SessionCookieHoldsAnAuthenticationTicket()
        {
            Assert.Equal("EltaVan", Probe("call=session-cookie"));
        }

        [Fact]
        public void ASessionIsExpiredWhenANewSessionComesWithAnOldSessionCookie()
        {
            // A cookie naming a session the server no longer has makes the new session count as
            // expired; with no cookie it does not.
            Assert.Equal("True", Probe("call=expired", cookie: "ASP.NET_SessionId=gone0000000000000000000"));
            Assert.Equal("False", Probe("call=expired"));
        }

        [Fact]
        public void CurrentUserIsTheRequestsUserInCapitals()
        {
            Assert.Equal("ALICE", Probe("call=user&name=alice"));
        }

        [Fact]
        public void ExceptionsAreLoggedToTheDaysErrorFile()
        {
            string log = Probe("call=error&message=disk%20full");

            // The probe answers with the logged text, which starts with the request address and
            // then gives the message and the line number taken from the trace.
            Assert.Contains("Error in http://127.0.0.1:8085/LibraryProbe.aspx?call=error", log);
            Assert.Contains("Error Message : disk full\r\nLine No : 12", log);
        }

        [Fact]
        public void UploadsAreSavedUnderTheUsersFolderAndImagesKnownByTheirFirstBytes()
        {
            string saved = Probe("call=upload", File("my notes.txt", new byte[] { 1, 2, 3 }));

            // The saved name is doc_, a dd.dd.yyyy date, an underscore, then the uploaded name
            // with its space removed; the bytes must land under UploadFile/u1 in the site folder.
            Assert.Matches(@"^doc_\d\d\.\d\d\.\d{4}_.*mynotes\.txt$", saved);
            Assert.Equal(new byte[] { 1, 2, 3 }, System.IO.File.ReadAllBytes(Path.Combine(SiteFixture.WebRoot, "UploadFile", "u1", saved)));
            // One upload is recognised as an image and the other is not; both their first bytes
            // and their names differ.
            Assert.Equal("True", Probe("call=image", File("a.png", new byte[] { 137, 80, 78, 71 })));
            Assert.Equal("False", Probe("call=image", File("a.txt", new byte[] { 65, 66 })));
        }
    }
}
