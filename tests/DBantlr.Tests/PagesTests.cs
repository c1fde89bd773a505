/*
 * Fetches About with no extension and Contact with .aspx from the running site and checks each
 * page's heading.
 */
using Xunit;

namespace DBantlr.Tests
{
    [Collection("site")]
    public class PagesTests
    {
        [Fact]
        public void AboutAndContactAnswerWithTheirPages()
        {
            Assert.Contains("<h2>About</h2>", SiteFixture.Get("About"));
            Assert.Contains("<h2>Contact</h2>", SiteFixture.Get("Contact.aspx"));
        }
    }
}
