/*
 * These tests check BrowserControlFactory and ApiBrowserControlFactory. They cover the defaults
 * the factories apply to each control they create: control type, address or html, binding, and API
 * clients. They also cover when the factories refuse, and how arguments given to one call override
 * or add to those defaults. Every control is created as Offscreen, so no window is needed.
 */
using System;
using System.Linq;
using EmbeddedBrowser.Classes;
using EmbeddedBrowser.Enums;
using EmbeddedBrowser.Interfaces;
using Xunit;

namespace EmbeddedBrowser.Tests
{
    public class FactoryTests
    {
        private static readonly Uri App = new Uri("https://app.local/");

        [Fact]
        public void CreatesTheDefaultTypeShowingTheDefaultHtmlWithTheDefaultBinding()
        {
            var factory = new BrowserControlFactory
            {
                DefaultControlType = BrowserControlType.Offscreen,
                DefaultJavascriptBindingObject = new JavascriptBindingObject("calc", new Calculator()),
            };
            // This one call sets both the default address and the html, so the control opens at
            // App and its script sees the default "calc" binding: calc.add(1, 2) = 3.
            factory.SetDefaultAddressAndHtml(new LoadableHtml(App, "<script>var sum = calc.add(1, 2);</script>"));

            var control = Wait.Loaded(factory.CreateBrowserControl());

            Assert.IsType<Offscreen.BrowserControl>(control);
            Assert.Equal(App.ToString(), control.Address);
            Assert.Equal(3, Wait.Value(control, "sum"));
        }

        [Fact]
        public void RefusesWithoutAnAddressOrAControlType()
        {
            var factory = new BrowserControlFactory { DefaultControlType = BrowserControlType.Offscreen };
            // With no default address the factory throws exactly System.Exception, since
            // Assert.Throws does not accept derived types.
            Assert.Throws<Exception>(() => factory.CreateBrowserControl());

            factory.DefaultAddress = "about:blank";
            factory.DefaultControlType = BrowserControlType.Default; // not a default: taken as Unknown
            Assert.Throws<InvalidOperationException>(() => factory.CreateBrowserControl());
        }

        [Fact]
        public void IgnoresItsDefaultsWhenAsked_AndAGivenBindingReplacesTheDefaultOfItsName()
        {
            var factory = new BrowserControlFactory
            {
                DefaultControlType = BrowserControlType.Offscreen,
                DefaultJavascriptBindingObject = new JavascriptBindingObject("calc", new Calculator()),
            };

            // With ignoreDefaults, the default binding is left out, so calc is undefined in the
            // page.
            var bare = Wait.Loaded(factory.CreateBrowserControl(new LoadableHtml(App, "<p>bare</p>"), ignoreDefaults: true));
            Assert.Equal("undefined", Wait.Value(bare, "typeof calc"));

            // The given binding named "calc" replaces the default one. calc is now the .NET string
            // "given", and the page calls its ToUpperInvariant as toUpperInvariant, which gives
            // "GIVEN".
            var replaced = Wait.Loaded(factory.CreateBrowserControl(
                new LoadableHtml(App, "<p>replaced</p>"), new JavascriptBindingObject("calc", "given")));
            Assert.Equal("GIVEN", Wait.Value(replaced, "calc.toUpperInvariant()"));
        }

        [Fact]
        public void ApiFactoryControlsCarryTheDefaultClientsAndTheGivenOne()
        {
            var factory = new ApiBrowserControlFactory(new[] { new RecordingClient("https://one.local/") })
            {
                DefaultControlType = BrowserControlType.Offscreen,
                DefaultAddress = "about:blank",
            };
            factory.AddDefaultApiRequestClient(new RecordingClient("https://two.local/"));

            var control = (IAuthenticatedBrowserControl)factory.CreateBrowserControl(new RecordingClient("https://three.local/"));

            Assert.IsType<Offscreen.ApiBrowserControl>(control);
            // The three clients come from the constructor, from the later add and from this call.
            // The hosts are sorted so that their order does not matter.
            Assert.Equal(new[] { "one.local", "three.local", "two.local" }, control.GetRegisteredApiBaseAddresses().Select(a => a.Host).OrderBy(h => h));

            // This client has the same base address as the default one.local. The request is
            // recorded by it alone, so a given client takes the place of a default with the same
            // base.
            var given = new RecordingClient("https://one.local/");
            RecordingClient.Xhr(Wait.Loaded(factory.CreateBrowserControl(given)), "GET", "https://one.local/items");
            Assert.Single(given.Requests);
        }

        [Fact]
        public void ApiFactoryInheritedOverloadsAlsoCreateApiControls()
        {
            var factory = new ApiBrowserControlFactory(new[] { new RecordingClient("https://one.local/") })
            {
                DefaultControlType = BrowserControlType.Offscreen,
            };

            // The inherited overload that takes only an address still makes an API control
            // carrying the default client. With ignoreDefaults it carries none.
            var control = Assert.IsAssignableFrom<IAuthenticatedBrowserControl>(factory.CreateBrowserControl("about:blank"));
            Assert.Equal("one.local", control.GetRegisteredApiBaseAddresses().Single().Host);

            var bare = Assert.IsAssignableFrom<IAuthenticatedBrowserControl>(
                factory.CreateBrowserControl(BrowserControlType.Offscreen, "about:blank", ignoreDefaults: true));
            Assert.Empty(bare.GetRegisteredApiBaseAddresses());
        }

        [Fact]
        public void ApiFactoryRemovesAndReplacesDefaultClientsByBaseAddress()
        {
            var factory = new ApiBrowserControlFactory(new[] { new RecordingClient("https://one.local/"), new RecordingClient("https://two.local/") });

            // Removing one.local twice gives true and then false. Two.local is removed through a
            // different RecordingClient instance, so clients are matched by base address, not by
            // identity.
            Assert.True(factory.RemoveDefaultApiRequestClient(new Uri("https://one.local/")));
            Assert.False(factory.RemoveDefaultApiRequestClient(new Uri("https://one.local/")));
            Assert.True(factory.RemoveDefaultApiRequestClient(new RecordingClient("https://two.local/")));
            Assert.Empty(factory.GetRegisteredDefaultApiBaseAddresses());

            factory.AddDefaultApiRequestClient(new RecordingClient("https://one.local/"));
            // The Set call replaces the one.local client added just before, leaving only
            // three.local.
            factory.SetDefaultApiRequestClients(new[] { new RecordingClient("https://three.local/") });
            Assert.Equal("three.local", factory.GetRegisteredDefaultApiBaseAddresses().Single().Host);
        }
    }
}
