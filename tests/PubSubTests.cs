/*
 * Checks that messages on the account's live channel reach the add-in: a layer_updated message
 * changes the cached layer and the cells that show it, and a layer created through the REST client
 * arrives as layer_added.
 */
using Xunit;

namespace Stratosphere.Tests
{
    public class PubSubTests : HostTest
    {
        [Fact]
        public void APublishedLayerUpdateChangesTheCachedLayerAndRecalculates()
        {
            Host.SignIn();
            Host.Type("J1", "=StratosphereArea(\"proj2001\", \"lay3002\")");
            var layer = Host.Layer("proj2001", "lay3002");

            Assert.True(GlobalClass.PubSubPublish(new { action = "layer_updated", values = new { id = "lay3002", projectId = "proj2001", title = "B", area = 99.5, length = 12.5, count = 7 } }));
            Host.WaitFor(() => 99.5m.Equals(Host.App.Excel.Range("J1").Value));
            Assert.Equal(12.5m, layer.Length);
            Assert.Equal(7, layer.Count);
            Host.SignOut();
        }

        [Fact]
        public void ALayerCreatedThroughTheRestClientReachesTheSubscriberAsLayerAdded()
        {
            Host.SignIn();
            Host.Type("J2", "=StratosphereTitle(\"proj2002\", \"lay3003\")");
            // The server publishes layer_added on the account's channel when it creates a layer,
            // so the layer reaches the cache without a refresh.
            var layer = GlobalClass.GetRestClient().NewLayer("proj2002", "Pushed");
            Host.WaitFor(() => Host.Layer("proj2002", layer.Id)?.Title == "Pushed");
            Host.SignOut();
        }
    }
}
