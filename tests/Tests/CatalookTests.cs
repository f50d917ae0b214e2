using System.Collections.Specialized;
using branoRo.DNN.Modules.CatalookUrlProvider;
using Xunit;

namespace Tests
{
    public class CatalookTests
    {
        [Fact]
        public void ProviderSettingsRoundTripThroughWebConfigAttributes()
        {
            NameValueCollection attributes = new NameValueCollection();
            attributes["urlPath"] = "shop";
            attributes["startingProductId"] = "100";
            attributes["hideListParm"] = "false";
            attributes["noDnnPagePathTabId"] = "55";
            CatalookModuleProvider provider = new CatalookModuleProvider("catalook", attributes, 0);

            var settings = provider.GetProviderPortalSettings();

            Assert.Equal("shop", settings["urlPath"]);
            Assert.Equal("100", settings["startingProductId"]);
            Assert.Equal("False", settings["hideListParm"]);
            Assert.Null(settings["productIdInUrl"]);
            Assert.False(provider.AlwaysUsesDnnPagePath(0));
        }
    }
}
