/*
 * Checks Win32Request and Win32RequestBuilder without a running server. It covers dropped empty
 * entries, a round trip through the text form, raw requests that are refused before any pipe is
 * opened, and the entries SetAuthentication adds.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using fullphat.libSnarlWin32;
using Xunit;

namespace HeySnarl2.Tests
{
    public class RequestTests
    {
        [Fact]
        public void EmptyValuesAndPortZeroAddNoEntry()
        {
            // Empty strings and port 0 are dropped, leaving app-id, title and uid in builder
            // order.
            Win32Request request = Win32RequestBuilder.NotifyRequest("demo", "", "Hello", "", "", "7", "", 0, "");
            Assert.Equal("notify?app-id=demo&title=Hello&uid=7", request.ToString());
        }

        [Fact]
        public void TextFormReadsBackTheSameRequest()
        {
            // '&', '=', a newline and '%' in keys or values survive the round trip only because
            // the text form percent-encodes them; port 80 becomes "80".
            Win32Request request = Win32RequestBuilder.NotifyRequest("a&b", "", "x=y", "line 1\nline 2 100%", "", "", "", 80, "");
            Win32Request copy = new Win32Request(request.ToString());

            Assert.Equal(request.Content, copy.Content);
            Assert.Equal(request.ToString(), copy.ToString());
        }

        [Theory]
        [InlineData("bogus")]
        [InlineData("notify?title")]
        [InlineData("notify?=Hello")]
        [InlineData("notify?title=a&title=b")]
        public void MalformedRawRequestIsAnsweredWithoutSending(string raw)
        {
            Win32Request request = new Win32Request(raw);

            // An invalid request prints exactly the text it was given.
            Assert.Equal(raw, request.ToString());
            // SendRequest checks validity before it connects, so BadRequest comes back with no
            // server running.
            Assert.Equal(StatusCodes.BadRequest, SnarlWin32.SendRequest(request).StatusCode);
        }

        [Fact]
        public void KeyHashIsMadeFromPasswordAndSalt()
        {
            Win32Request request = Win32RequestBuilder.UnsubscribeRequest("7");
            // The lower-case name is upper-cased, so "sha256" and "SHA256" give the same
            // algorithm.
            request.SetAuthentication(SnarlWin32.HashTypeFromString("sha256"), "secret");
            Win32Request other = Win32RequestBuilder.UnsubscribeRequest("7");
            other.SetAuthentication(SnarlWin32.HashTypeFromString("SHA256"), "secret");

            string salt = request.Content["salt"];
            Assert.Equal("SHA256", request.Content["hash-type"]);
            Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("secret" + salt))), request.Content["key-hash"]);
            // Each call draws a fresh 16-byte salt, so two requests with the same password carry
            // different salts.
            Assert.NotEqual(salt, other.Content["salt"]);
            // Only the hash of the password goes into the text, never the password itself.
            Assert.DoesNotContain("secret", request.ToString());
        }

        [Fact]
        public void UnknownHashTypeAddsNoAuthentication()
        {
            Win32Request request = Win32RequestBuilder.UnsubscribeRequest("7");
            // "crc32" is not one of the four known names, so SetAuthentication receives a value
            // whose Name is null and adds nothing.
            request.SetAuthentication(SnarlWin32.HashTypeFromString("crc32"), "secret");
            Assert.Equal("unsubscribe?uid=7", request.ToString());
        }
    }
}
