using System.Net;
using System.Net.Http;
using Xunit;

namespace Renrilix.Partners.Api.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Global.asax's registration (container, attribute routes, handler, filter) routes a call to its controller.
        /// </summary>
        [Fact]
        public void StartedHostRoutesARequestToItsController()
        {
            var (status, body) = Host.Send(HttpMethod.Post, "api/metrik/add", new { });

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.False((bool)body);
        }
    }
}
