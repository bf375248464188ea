/*
 * Renders the site's root page as a collapsible panel of filter checkboxes, followed by the
 * filtered coordinations grouped by chapter in virtualized lists. The page reuses one view model,
 * obtained through GetOrCreateDataContext and read back through DataContext, and shows only a
 * loading message until that model reports IsInitialized. BuildRenderTree builds the whole tree by
 * hand. Seven filter groups share BuildFilterList, which reads and writes view-model state only
 * through the delegates it is given. Each coordination goes through BuildCoordination, then
 * BuildCoordinationItem per item, with AddImage emitting every small icon.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;

using Shipwreck.PrimagiItems.Web.ViewModels;
using Shipwreck.ViewModelUtils.Components;

namespace Shipwreck.PrimagiItems.Web.Pages
{
    [Route("/")]
    public class IndexPage : FrameworkPageBase
    {
        [Inject]
        public HttpClient Http { get; set; }

        /// <summary>
        /// Hides the base property with a direct cast: a null base value gives null, while a base
        /// value of another type throws InvalidCastException.
        /// </summary>
        public new IndexPageViewModel DataContext
            => (IndexPageViewModel)base.DataContext;

        protected override bool ImplicitRender
            => false;

        /// <summary>
        /// Keeps an existing IndexPageViewModel if the base already holds one; otherwise it builds
        /// a new one bound to this page.
        /// </summary>
        protected override ViewModelUtils.FrameworkPageViewModel GetOrCreateDataContext()
            => (base.DataContext as IndexPageViewModel) ?? new IndexPageViewModel(this);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Read once into a local so the lambdas below capture this view model instance.
            var d = DataContext;

            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "ワッチャプリマジ！アイテム一覧")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "container");
            // Comparing with `!= true` covers both a null view model and one not yet initialized,
            // so `d` is non-null in the else branch.
            if (d?.IsInitialized != true)
            {
                builder.AddMarkupContent(5, "<div>データを取得しています。</div>");
            }
            else
            {
                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "type", "button");
                builder.AddAttribute(8, "class", "btn btn-primary");
                // Creating the callback with this page as receiver makes Blazor re-render the page
                // after ToggleIsCollapsed runs.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, d.ToggleIsCollapsed));
                builder.AddContent(10, "検索条件");
                builder.CloseElement();

                builder.OpenElement(11, "div");
                // IsCollapsed is three-state. True is plain "collapse", false adds "show", and
                // null gives "collapsing" while the panel is changing state.
                builder.AddAttribute(12, "class", d.IsCollapsed == true ? "collapse" : (d.IsCollapsed == false ? "collapse show" : "collapsing"));
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "card card-body");

                // Each group starts on its own multiple of ten. BuildFilterList uses `sequence`
                // through `sequence + 2`, so 20, 30 and so on keep the groups' frames from
                // overlapping.
                BuildFilterList(builder, 20, d.Chapters, "章",
                    () => d.AllChaptersSelected, v => d.AllChaptersSelected = v,
                    e => e.Key, e => e.Value, e => e.IsSelected, (e, v) => e.IsSelected = v);
                BuildFilterList(builder, 30, d.Brands, "ブランド",
                    () => d.AllBrandsSelected, v => d.AllBrandsSelected = v,
                    e => e.Key, e => e.Value, e => e.IsSelected, (e, v) => e.IsSelected = v);
                BuildFilterList(builder, 40, d.Rarities, "レアリティ",
                    () => d.AllRaritiesSelected, v => d.AllRaritiesSelected = v,
                    e => e.Key, e => e.Value, e => e.IsSelected, (e, v) => e.IsSelected = v);
                BuildFilterList(builder, 50, d.Categories, "カテゴリー",
                    () => d.AllCategoriesSelected, v => d.AllCategoriesSelected = v,
                    e => e.Key, e => e.Value, e => e.IsSelected, (e, v) => e.IsSelected = v);
                BuildFilterList(builder, 60, d.Colors, "いろ",
                    () => d.AllColorsSelected, v => d.AllColorsSelected = v,
                    e => e.Key, e => e.Value, e => e.IsSelected, (e, v) => e.IsSelected = v);
                BuildFilterList(builder, 70, d.Genres, "スタイル",
                    () => d.AllGenresSelected, v => d.AllGenresSelected = v,
                    e => e.Key, e => e.Value, e => e.IsSelected, (e, v) => e.IsSelected = v);
                BuildFilterList(builder, 80, d.SubCategories, "テイスト",
                    () => d.AllSubCategoriesSelected, v => d.AllSubCategoriesSelected = v,
                    e => e.Key, e => e.Value, e => e.IsSelected, (e, v) => e.IsSelected = v);

                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "row");
                builder.OpenComponent<Checkbox>(92);
                // Passes the current value plus a setter lambda, so the checkbox writes straight
                // back to HidesSpoiler.
                builder.AddAttribute(93, "IsChecked", d.HidesSpoiler);
                builder.AddAttribute(94, "IsCheckedChanged", (Action<bool>)(v => d.HidesSpoiler = v));
                builder.AddAttribute(95, "ChildContent", (RenderFragment)(b => b.AddContent(0, "ネタバレ非表示")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<ListScope<CoordinationViewModel>>(100);
                // The child content reads d.Filtered each time it renders, so it reflects whatever
                // the collection holds then.
                builder.AddAttribute(101, "Source", d.Filtered);
                builder.AddAttribute(102, "ChildContent", (RenderFragment)(b2 =>
                {
                    // An empty result renders nothing at all, not even chapter headings.
                    if (d.Filtered.Count > 0)
                    {
                        // GroupBy keeps chapters in order of first appearance in Filtered; the
                        // items within each chapter are sorted separately below.
                        foreach (var g in DataContext.Filtered.GroupBy(e => e.ChapterId))
                        {
                            b2.OpenElement(0, "h2");
                            // The heading takes the display name of the group's first element,
                            // which assumes every entry with one ChapterId shares the same name.
                            b2.AddContent(1, g.First().ChapterDisplayName);
                            b2.CloseElement();

                            b2.OpenComponent<Virtualize<CoordinationViewModel>>(2);
                            // ToList fixes the sorted order into a list for Virtualize, which
                            // renders only the rows near the visible area.
                            b2.AddAttribute(3, "Items", g.OrderBy(e => e.DirectoryNumber).ToList());
                            // Converts each item into a fragment that calls BuildCoordination for
                            // it.
                            b2.AddAttribute(4, "ChildContent", (RenderFragment<CoordinationViewModel>)(c => b3 => BuildCoordination(b3, c)));
                            b2.CloseComponent();
                        }
                    }
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private static void BuildFilterList<T>(
            RenderTreeBuilder builder,
            int sequence,
            Collection<T> source,
            string label,
            Func<bool?> getAllSelected,
            Action<bool?> setAllSelected,
            Func<T, object> getKey,
            Func<T, object> getValue,
            Func<T, bool> getIsSelected,
            Action<T, bool> setIsSelected)
            where T : class
        {
            // Uses three sequence numbers starting at `sequence`; callers leave gaps of ten
            // between groups.
            builder.OpenComponent<ListScope<T>>(sequence);
            builder.AddAttribute(sequence + 1, "Source", source);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(b2 =>
            {
                // When the source has no entries, neither the group label nor its "select all"
                // checkbox appears.
                if (source.Count > 0)
                {
                    b2.OpenElement(0, "div");
                    b2.AddAttribute(1, "class", "row");
                    b2.OpenComponent<Checkbox>(2);
                    // A null (some but not all entries selected) shows as the indeterminate state.
                    b2.AddAttribute(3, "NullableIsChecked", getAllSelected());
                    // The delegate goes to the checkbox as is, so a toggle sets the all-selected
                    // state that the view model exposes.
                    b2.AddAttribute(4, "NullableIsCheckedChanged", setAllSelected);
                    b2.AddAttribute(5, "ChildContent", (RenderFragment)(b3 => b3.AddContent(0, label)));
                    b2.CloseComponent();
                    b2.CloseElement();

                    b2.OpenElement(6, "div");
                    b2.AddAttribute(7, "class", "row");
                    b2.OpenElement(8, "div");
                    b2.AddAttribute(9, "class", "form-inline");
                    // Every entry reuses sequence 10. SetKey below lets the diff match entries by
                    // key instead of by position, and Blazor rejects duplicate keys among these
                    // siblings.
                    foreach (var e in source)
                    {
                        b2.OpenComponent<DataContextScope>(10);
                        b2.AddAttribute(11, "DataContext", e);
                        b2.AddAttribute(12, "ChildContent", (RenderFragment)(b3 =>
                        {
                            b3.OpenComponent<Checkbox>(0);
                            // `e` is a fresh variable on each foreach iteration, so each
                            // checkbox's lambdas act on its own entry.
                            b3.AddAttribute(1, "IsChecked", getIsSelected(e));
                            b3.AddAttribute(2, "IsCheckedChanged", (Action<bool>)(v => setIsSelected(e, v)));
                            b3.AddAttribute(3, "ChildContent", (RenderFragment)(b4 => b4.AddContent(0, getValue(e))));
                            b3.CloseComponent();
                        }));
                        b2.SetKey(getKey(e));
                        b2.CloseComponent();
                    }
                    b2.CloseElement();
                    b2.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one row: a heading with the coordination name, then one column per item. A hidden
        /// coordination shows "????" in place of icons and name.
        /// </summary>
        private static void BuildCoordination(RenderTreeBuilder builder, CoordinationViewModel c)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "h3");
            builder.AddAttribute(3, "class", "col-12");
            if (c.IsHidden)
            {
                builder.AddContent(4, "????");
            }
            else
            {
                // A rarity or brand set on the coordination is shown once here.
                // BuildCoordinationItem shows the per-item rarity or brand only when the
                // coordination-level one is null.
                if (c.Rarity != null)
                {
                    AddImage(builder, 10, c.Rarity.ImageUrl, c.Rarity.Value);
                }
                if (c.Brand != null)
                {
                    AddImage(builder, 20, c.Brand.ImageUrl, c.Brand.Value);
                }
                builder.AddContent(30, c.Name);
            }
            builder.CloseElement();

            foreach (var e in c.Items)
            {
                builder.OpenComponent<DataContextScope>(40);
                builder.AddAttribute(41, "DataContext", e);
                builder.AddAttribute(42, "ChildContent", (RenderFragment)(b => BuildCoordinationItem(b, c, e)));
                // Items are keyed by their hash code, so matching across renders follows
                // GetHashCode rather than list position.
                builder.SetKey(e.GetHashCode());
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one item column holding its picture, then a caption with rarity, brand, category,
        /// style and taste. The caption becomes "????" when the parent coordination is hidden.
        /// </summary>
        private static void BuildCoordinationItem(RenderTreeBuilder builder, CoordinationViewModel c, CoordinationItemViewModel e)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-3");
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "class", "img-fluid");
            builder.AddAttribute(4, "loading", "lazy");
            builder.AddAttribute(5, "src", e.ImageUrl);
            // A null value makes Blazor omit the style attribute. Items that are not visible are
            // drawn greyscale at 65% opacity.
            builder.AddAttribute(6, "style", e.IsVisible ? null : "filter:grayscale(1);opacity:0.65;");
            builder.CloseElement();

            builder.OpenElement(7, "h4");
            if (c.IsHidden)
            {
                builder.AddContent(8, "????");
            }
            else
            {
                if (c.Rarity == null)
                {
                    // Null-conditional access means a missing rarity still emits an img element,
                    // just without src or alt.
                    AddImage(builder, 10, e.Rarity?.ImageUrl, e.Rarity?.Value);
                }
                if (c.Brand == null)
                {
                    AddImage(builder, 20, e.Brand?.ImageUrl, e.Brand?.Value);
                }
                builder.AddContent(30, e.CategoryName);
                // A genre-colour icon replaces the text form. Otherwise the caption reads "color -
                // genre", and a null part leaves an empty side, for example " - Pop" when Color is
                // null.
                if (e.GenreColor != null)
                {
                    AddImage(builder, 40, e.GenreColor.ImageUrl, null);
                }
                else
                {
                    builder.AddContent(50, e.Color?.Value);
                    builder.AddContent(51, " - ");
                    builder.AddContent(52, e.Genre?.Value);
                }
                AddImage(builder, 60, e.SubCategory?.ImageUrl, e.SubCategory?.Value);
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence numbers `sequence` through `sequence + 4`, which is why callers pass 10,
        /// 20, 40 and 60. A null source or alternate leaves that attribute off the lazy-loaded
        /// image.
        /// </summary>
        private static void AddImage(RenderTreeBuilder builder, int sequence, object source, object alternate)
        {
            builder.OpenElement(sequence, "img");
            builder.AddAttribute(sequence + 1, "class", "img-fluid");
            builder.AddAttribute(sequence + 2, "loading", "lazy");
            builder.AddAttribute(sequence + 3, "src", source);
            builder.AddAttribute(sequence + 4, "alt", alternate);
            builder.CloseElement();
        }
    }
}
