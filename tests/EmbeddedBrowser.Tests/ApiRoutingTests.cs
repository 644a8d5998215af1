/*
 * These tests check that requests from the offscreen API control's page reach a registered client
 * when their address lies under that client's base address, and that other addresses do not. They
 * also check that clients are kept one per base address. Each test makes RecordingClient instances
 * and waits for the control to load. It then compares the one-line string that RecordingClient.Xhr
 * returns. As the expected values show, that string holds the status, a content type, the host,
 * and then the request as the client recorded it.
 */
using System;
using System.Linq;
using System.Net;
using EmbeddedBrowser.Classes;
using Xunit;

namespace EmbeddedBrowser.Tests
{
    /// <summary>A page's requests under a registered client's base address go through that client.</summary>
    public class ApiRoutingTests
    {
        [Fact]
        public void PageRequestsUnderTheBaseAddressGoThroughTheClient()
        {
            // the page itself is registered html under the client's base: it is not asked of the client
            var client = new RecordingClient("https://app.local/api/");
            // The page's own address lies under the client's base, but it is served from the
            // registered html, so the client records nothing.
            var control = Wait.Loaded(new Offscreen.ApiBrowserControl(client, new LoadableHtml(new Uri("https://app.local/api/index.html"), "<p>app</p>")));
            Assert.Empty(client.Requests);

            Assert.Equal("201 text/plain app.local GET https://app.local/api/items",
                RecordingClient.Xhr(control, "GET", "https://app.local/api/items"));
            // The JSON body "{\"a\": 1}" is recorded compacted as {"a":1}, while the text/plain
            // body below is recorded with its content type.
            Assert.Equal("201 text/plain app.local POST https://app.local/api/items {\"a\":1}",
                RecordingClient.Xhr(control, "POST", "items", "application/json", "{\"a\": 1}"));
            Assert.Equal("201 text/plain app.local POST https://app.local/api/notes text/plain hello",
                RecordingClient.Xhr(control, "POST", "notes", "text/plain", "hello"));
            // A PATCH sent with no body is recorded with an empty JSON object, {}.
            Assert.Equal("201 text/plain app.local PATCH https://app.local/api/items {}",
                RecordingClient.Xhr(control, "PATCH", "items"));
            // The DELETE answers 200 with nothing recorded after the address, unlike the 201
            // answers above.
            Assert.Equal("200 text/plain app.local DELETE https://app.local/api/items/1",
                RecordingClient.Xhr(control, "DELETE", "items/1"));

            var routed = client.Requests.Count;
            // This address lies under no registered base address, so it must not reach the client.
            // The status 0 shows that the page's request got no answer, and the unchanged count
            // shows that the client was not called.
            Assert.StartsWith("0 ", RecordingClient.Xhr(control, "GET", "http://127.0.0.1:1/api/items"));
            Assert.Equal(routed, client.Requests.Count);
        }

        [Fact]
        public void AFailedDeleteIsSentAgain_AndAFailureReachesThePageWithoutABody()
        {
            // The 405 given for DELETE makes the first attempt fail. The control then sends the
            // request again with a {} body, and that second 201 is what reaches the page, as the
            // two recorded requests show.
            var client = new RecordingClient("https://api.local/") { DeleteStatus = HttpStatusCode.MethodNotAllowed };
            var control = Wait.Loaded(new Offscreen.ApiBrowserControl(client, new LoadableHtml(new Uri("https://app.local/"), "<p>app</p>")));

            // The page is at app.local and the API at api.local, so a base address does not have
            // to match the page's host.
            Assert.Equal("201 text/plain api.local DELETE https://api.local/items/1 {}",
                RecordingClient.Xhr(control, "DELETE", "https://api.local/items/1"));
            Assert.Equal(new[] { "DELETE https://api.local/items/1", "DELETE https://api.local/items/1 {}" }, client.Requests);

            client.Status = HttpStatusCode.NotFound;
            // The expected fields are status, content type, host and then the text. For a failure,
            // the fourth field is empty, so no body reaches the page.
            var failure = RecordingClient.Xhr(control, "GET", "https://api.local/missing").Split(' ');
            Assert.Equal("404", failure[0]);
            Assert.Equal("api.local", failure[2]);
            Assert.Equal("", failure[3]);
        }

        [Fact]
        public void ClientsAreAddedRemovedAndReplacedByBaseAddress()
        {
            var two = new RecordingClient("https://two.local/");
            var control = new Offscreen.ApiBrowserControl(new RecordingClient("https://one.local/"));

            // Adding the new base address returns true. Adding it again returns false, and
            // removing a base address that is already gone also returns false.
            Assert.True(control.AddApiRequestClients(new[] { two }));
            Assert.False(control.AddApiRequestClient(two));
            Assert.True(control.RemoveApiRequestClient(new Uri("https://one.local/")));
            Assert.False(control.RemoveApiRequestClients(new[] { new Uri("https://one.local/") }));
            Assert.Equal("two.local", control.GetRegisteredApiBaseAddresses().Single().Host);

            // The Set call replaces every registered client, so two.local is gone and only
            // three.local is left.
            control.SetApiRequestClients(new[] { new RecordingClient("https://three.local/") });
            Assert.Equal("three.local", control.GetRegisteredApiBaseAddresses().Single().Host);
        }
    }
}
