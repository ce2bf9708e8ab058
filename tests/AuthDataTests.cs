/*
 * Checks how SmartPrintApiClient.AuthData stores a login token: setting it writes the JSON to
 * data/smartprint.data beside the engine assembly in a form that does not hold the access token in
 * plain text, and AuthToken, AuthorizationHeader and IsAuthTokenValid then reflect that token.
 */
using System.IO;
using SmartPrintEngine;
using Xunit;

namespace SmartPrint.Tests
{
    public class AuthDataTests
    {
        [Fact]
        public void StoredTokenIsEncryptedAndReadBack()
        {
            const string json = "{\"access_token\":\"abc123\",\"session_state\":\"s1\",\"authenticator\":\"a1\"}";

            SmartPrintApiClient.AuthData = json;

            string stored = File.ReadAllText(AuthFile);
            Assert.DoesNotContain("abc123", stored);
            Assert.NotEqual(json, stored);
            Assert.Equal("abc123", SmartPrintApiClient.AuthToken.AccessToken);
            Assert.Equal("Bearer abc123", SmartPrintApiClient.AuthorizationHeader);
            Assert.True(SmartPrintApiClient.IsAuthTokenValid);
        }

        [Fact]
        public void WithoutStoredAccessTokenTheTokenIsNotValid()
        {
            SmartPrintApiClient.AuthData = "{\"session_state\":\"s1\"}";
            Assert.False(SmartPrintApiClient.IsAuthTokenValid);

            // Clearing the data and deleting the file shows that having no stored token at all
            // also counts as not valid.
            SmartPrintApiClient.AuthData = "";
            File.Delete(AuthFile);
            Assert.False(SmartPrintApiClient.IsAuthTokenValid);
        }

        private static string AuthFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(SmartPrintApiClient).Assembly.Location), "data", "smartprint.data"); }
        }
    }
}
