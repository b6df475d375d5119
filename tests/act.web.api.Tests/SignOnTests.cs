using System;
using System.Security;
using act.web.api.Auth;
using act.web.api.Security;
using act.web.http.Services;
using Act.Framework;
using Act.SDK.Mapping;
using log4net;
using Xunit;

namespace act.web.api.Tests
{
    public class SignOnTests
    {
        static readonly Guid AdminID = new Guid("5f1b6a52-3c1e-4f43-9d0a-1b2c3d4e5f60");

        static ActConnector NewConnector()
        {
            Assert.NotNull(Install.Folder);
            return new ActConnector(new NeededMapProvider(typeof(Claims).Assembly), LogManager.GetLogger(typeof(SignOnTests)));
        }

        [Fact]
        public void TheLicenceRefusesARightPassword()
        {
            var ex = Assert.Throws<ForbiddenException>(() => NewConnector().Connect(AuthenticationMechanisms.BasicAuthentication, "Admin", "admin", "localhost", "Demo", null, false, false));
            Assert.Equal("Subscription required.", ex.Message);
            Assert.Equal(ExceptionCode.ForbiddenSubscriptionRequired, ex.Code);
        }

        [Fact]
        public void AWrongPasswordIsAnInvalidLogon()
        {
            Assert.Throws<InvalidLogonException>(() => NewConnector().Connect(AuthenticationMechanisms.BasicAuthentication, "Admin", "wrong", "localhost", "Demo", null, false, false));
        }

        [Fact]
        public void ADatabaseTheAdminFileHidesIsRefused()
        {
            Assert.Throws<UnauthorizedAccessException>(() => NewConnector().Connect(AuthenticationMechanisms.BasicAuthentication, "Admin", "admin", "localhost", "Archive", null, true, false));
        }

        [Fact]
        public void AnElevatedConnectCachesTheSession()
        {
            var connector = NewConnector();
            var id = connector.Connect(AuthenticationMechanisms.BasicAuthentication, "Admin", "admin", "localhost", "Demo", null, true, false);

            Assert.Equal(AdminID, id);
            var session = connector.GetInstance("LOCALHOST", "demo").UserInstances.Get("admin") as ActUserInstance;
            Assert.True(session.Framework.IsLoggedOn);
            Assert.Equal(AdminID, session.Framework.CurrentUser.ID);
            Assert.NotNull(session.Mappers);
        }

        [Fact]
        public void TheTokenParserReadsItsOwnTokenAndRefusesAnother()
        {
            var claims = new Claims(AdminID, "Admin", "localhost", "Demo", "tier", "issuer", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), "en-US");
            var token = new JsonWebTokenParser("one key").Encode(claims);

            var back = new JsonWebTokenParser("one key").Decode<Claims>(token);
            Assert.Equal(AdminID, back.ID);
            Assert.Equal("Admin", back.Username);
            Assert.Equal("Demo", back.Database);
            Assert.Equal(claims.IssuedAt, back.IssuedAt.ToUniversalTime());
            Assert.Throws<SecurityException>(() => new JsonWebTokenParser("another key").Decode<Claims>(token));
        }
    }
}
