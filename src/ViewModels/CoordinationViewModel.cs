/*
 * Hold one coordination and its items as the index page shows them, with every option taken from
 * the page's shared option lists. A coordination shows a rarity or brand only when all its items
 * agree on it. It is hidden when it is flagged as a spoiler while the page hides spoilers. Each
 * item is visible unless one of its options is deselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shipwreck.PrimagiItems.Web.ViewModels
{
    public sealed class CoordinationViewModel
    {
        public IndexPageViewModel PageViewModel { get; init; }

        public OptionViewModel Chapter { get; init; }

        public string ChapterId
            => Chapter.Key;

        public string ChapterDisplayName
            => Chapter.Value;

        public int DirectoryNumber { get; init; }

        public string Name { get; init; }

        public bool IsSpoiler { get; init; }

        /// <summary>
        /// Read live from the page, so switching HidesSpoiler changes this without rebuilding the
        /// coordination.
        /// </summary>
        public bool IsHidden
            => IsSpoiler && PageViewModel.HidesSpoiler;

        public List<CoordinationItemViewModel> Items { get; init; }

        /// <summary>
        /// Example: items rated SR and SR give SR, while SR and R give null; with no items the
        /// count is 0, so the result is null and Items[0] is never read.
        /// </summary>
        public OptionViewModel Rarity
            => Shared(e => e.Rarity);

        public OptionViewModel Brand
            => Shared(e => e.Brand);

        /// <summary>
        /// The option that all items share, or null where they differ.
        /// </summary>
        private OptionViewModel Shared(Func<CoordinationItemViewModel, OptionViewModel> selector)
            => Items.Select(selector).Distinct().Count() == 1 ? selector(Items[0]) : null;
    }

    public sealed class CoordinationItemViewModel
    {
        public string ImageUrl { get; init; }

        public OptionViewModel Rarity { get; init; }

        public OptionViewModel Brand { get; init; }

        public OptionViewModel Category { get; init; }

        /// <summary>
        /// Null when the item's category key matched no option.
        /// </summary>
        public string CategoryName
            => Category?.Value;

        public OptionViewModel Color { get; init; }

        public OptionViewModel Genre { get; init; }

        public OptionViewModel SubCategory { get; init; }

        /// <summary>
        /// Left out of IsVisible, so it never hides an item.
        /// </summary>
        public OptionViewModel GenreColor { get; init; }

        /// <summary>
        /// False when any option that the item has is unselected.
        /// </summary>
        public bool IsVisible
            => new[] { Rarity, Brand, Category, Color, Genre, SubCategory }.All(e => e?.IsSelected != false);
    }
}
