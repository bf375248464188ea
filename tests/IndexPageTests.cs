/*
 * Render the index page with bUnit, serving data.json from wwwroot in the test output folder
 * through a handler that maps request paths to files. The tests check the chapter and coordination
 * lists, the collapsing search panel, filtering by single options and by group checkboxes, and
 * spoiler hiding. Each test works through the rendered markup and the checkbox change events.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

using Shipwreck.PrimagiItems.Web.Pages;

namespace Shipwreck.PrimagiItems.Web.Tests
{
    public class IndexPageTests : BunitContext
    {
        private readonly IRenderedComponent<IndexPage> _Page;

        public IndexPageTests()
        {
            // Loose mode answers unplanned JS calls such as Reflect.set with defaults and still
            // records them, which the group checkbox test reads.
            JSInterop.Mode = JSRuntimeMode.Loose;
            // A singleton takes the place of the app's scoped HttpClient.
            Services.AddSingleton(new HttpClient(new DataFileHandler()) { BaseAddress = new Uri("http://localhost/") });
            _Page = Render<IndexPage>();
            // The data loads asynchronously, so each test starts only after the chapter headings
            // appear.
            _Page.WaitForAssertion(() => Assert.NotEmpty(_Page.FindAll("h2")));
        }

        private string[] Texts(string selector)
            => _Page.FindAll(selector).Select(e => e.TextContent).ToArray();

        /// <summary>
        /// Single throws unless exactly one label has this exact text.
        /// </summary>
        private IElement Input(string label)
            => _Page.FindAll("label").Single(e => e.TextContent == label).QuerySelector("input");

        [Fact]
        public void ListsCoordinationsOfDataFileByChapter()
        {
            Assert.Equal(new[] { "第2章", "第1章" }, Texts("h2"));
            Assert.Equal(new[] { "ネオンスターコーデ", "????", "マリンセーラーコーデ", "さくらリボンコーデ" }, Texts("h3"));
            // Rarity and brand stand on the coordination only where all its items share them.
            Assert.Equal(new[] { "SR", "ブランドB", "ブランドA", "R", "ブランドA" }, _Page.FindAll("h3 img").Select(e => e.GetAttribute("alt")));
            Assert.Equal(new[] { "R" }, _Page.FindAll("h4 img[alt='R']").Select(e => e.GetAttribute("alt")));
            Assert.Equal(
                new[] { "トップスブルー - クール", "ボトムスブルー - クール", "????", "トップスブルー - キュート", "ボトムスブルー - クール", "トップス", "ボトムス" },
                Texts("h4"));
            // Seven item images, the same count as the item headings above.
            Assert.Equal(7, _Page.FindAll("img[src='img/item.png']").Count);
        }

        [Fact]
        public void SearchButtonOpensAndClosesPanel()
        {
            // The card's parent class follows IsCollapsed: "collapse" for true, "collapsing" for
            // null, and "collapse show" for false.
            string Panel() => _Page.Find(".card").ParentElement.ClassName;
            Assert.True(((ViewModels.IndexPageViewModel)_Page.Instance.DataContext).IsCollapsed);
            Assert.Equal("collapse", Panel());
            _Page.Find("button").Click();
            Assert.Equal("collapsing", Panel());
            // The end state comes only after the 350 ms delay, so the test waits for it.
            _Page.WaitForAssertion(() => Assert.Equal("collapse show", Panel()));
            _Page.Find("button").Click();
            _Page.WaitForAssertion(() => Assert.Equal("collapse", Panel()));
        }

        [Fact]
        public void UntickedOptionGreysItsItemsAndDropsCoordinationsLeftEmpty()
        {
            // Unticking SR leaves only chapter 1 with a visible item. The greyed image carries a
            // style attribute but is still shown.
            Input("SR").Change(false);
            Assert.Equal(new[] { "第1章" }, Texts("h2"));
            Assert.Equal(new[] { "マリンセーラーコーデ", "さくらリボンコーデ" }, Texts("h3"));
            Assert.Equal(new[] { false, true, false, false }, _Page.FindAll("img[src='img/item.png']").Select(e => e.HasAttribute("style")));
            // With chapter 1 off as well, no chapter is left to list.
            Input("第1章").Change(false);
            Assert.Empty(_Page.FindAll("h2"));
        }

        [Fact]
        public void GroupCheckboxSelectsAllOrNoneAndShowsMixedState()
        {
            // The element reference id links recorded Reflect.set calls to this checkbox.
            var id = Input("レアリティ").GetAttribute("blazor:elementReference");
            bool? Rarities()
            {
                var set = JSInterop.Invocations["Reflect.set"].Last(i => ((ElementReference)i.Arguments[0]).Id == id);
                // The last indeterminate flag decides: true reads as null, and otherwise the
                // checked attribute gives true or false.
                return (bool)set.Arguments[2] ? null : Input("レアリティ").HasAttribute("checked");
            }
            Assert.True(Rarities());
            Input("R").Change(false);
            Assert.Null(Rarities());
            Input("SR").Change(false);
            Assert.False(Rarities());
            Assert.Empty(_Page.FindAll("h2"));
            Input("レアリティ").Change(true);
            Assert.True(Rarities());
            // Ticking the group selects every rarity again, which brings back all four
            // coordinations.
            Assert.Equal(4, Texts("h3").Length);
        }

        [Fact]
        public void SpoilerCheckboxHidesSpoilerCoordination()
        {
            Assert.DoesNotContain("ひみつのドレスコーデ", _Page.Markup);
            Input("ネタバレ非表示").Change(false);
            Assert.Contains("ひみつのドレスコーデ", Texts("h3"));
            // With spoilers shown, the "????" placeholder no longer appears anywhere.
            Assert.DoesNotContain("????", _Page.Markup);
            Input("ネタバレ非表示").Change(true);
            Assert.Contains("????", Texts("h3"));
        }

        private sealed class DataFileHandler : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(new HttpResponseMessage { Content = new StreamContent(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "wwwroot", request.RequestUri.AbsolutePath.TrimStart('/')))) });
        }
    }
}
