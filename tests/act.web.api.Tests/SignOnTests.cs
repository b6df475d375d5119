/*
 * Checks that signing on through an ActConnector as Admin to the Archive database on localhost
 * throws UnauthorizedAccessException, once the install folder is confirmed to resolve.
 */
using System;
using act.web.api.Auth;
using act.web.api.Security;
using Act.SDK.Mapping;
using log4net;
using Xunit;

namespace act.web.api.Tests
{
    public class SignOnTests
    {
        [Fact]
        public void ADatabaseTheAdminFileHidesIsRefused()
        {
            Assert.NotNull(Install.Folder);
            var connector = new ActConnector(new NeededMapProvider(typeof(Claims).Assembly), LogManager.GetLogger(typeof(SignOnTests)));

            Assert.Throws<UnauthorizedAccessException>(() => connector.Connect(AuthenticationMechanisms.BasicAuthentication, "Admin", "admin", "localhost", "Archive", null, true, false));
        }
    }
}
