/*
 * Starts the real application host in memory and checks that a POST to a funnel action without a
 * bearer token is answered 401 Unauthorized.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Ralrolix.OS.WebApi.Tests
{
    public class HostTests
    {
        [Fact]
        public async Task RequestWithoutTokenIsRefused()
        {
            using (var factory = new WebApplicationFactory<Program>())
            {
                var response = await factory.CreateClient().PostAsync("/api/Funnel/GetProvince", null);
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            }
        }
    }
}
