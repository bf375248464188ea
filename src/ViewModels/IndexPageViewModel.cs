/*
 * Back the index page. The page downloads data.json once and builds coordination view models whose
 * options are the same instances as those in the option lists. Every option gets a handler that
 * runs the filter again and raises the matching AllXSelected change, so the group checkboxes and
 * Filtered stay in step with each tick. InitializeDataAsync must finish before any option list is
 * read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;

using Shipwreck.PrimagiItems.Web.Pages;
using Shipwreck.ViewModelUtils;

namespace Shipwreck.PrimagiItems.Web.ViewModels
{
    public sealed class IndexPageViewModel : FrameworkPageViewModel
    {
        private Data _Data;
        private List<CoordinationViewModel> _Coordinations;
        private bool? _IsCollapsed = true;
        private bool _HidesSpoiler = true;

        public IndexPageViewModel(IndexPage page)
            : base(page)
        {
        }

        /// <summary>
        /// Each of these throws NullReferenceException if read before InitializeDataAsync has set
        /// _Data.
        /// </summary>
        public ObservableCollection<OptionViewModel> Chapters => _Data.Chapters;
        public ObservableCollection<OptionViewModel> Brands => _Data.Brands;
        public ObservableCollection<OptionViewModel> Rarities => _Data.Rarities;
        public ObservableCollection<OptionViewModel> Categories => _Data.Categories;
        public ObservableCollection<OptionViewModel> Colors => _Data.Colors;
        public ObservableCollection<OptionViewModel> Genres => _Data.Genres;
        public ObservableCollection<OptionViewModel> SubCategories => _Data.SubCategories;

        /// <summary>
        /// The getter gives true when every option is selected, null when only some are, and false
        /// when none are. The setter ignores null, so only true or false changes anything.
        /// </summary>
        public bool? AllChaptersSelected { get => AllSelected(Chapters); set => SelectAll(Chapters, value); }
        public bool? AllBrandsSelected { get => AllSelected(Brands); set => SelectAll(Brands, value); }
        public bool? AllRaritiesSelected { get => AllSelected(Rarities); set => SelectAll(Rarities, value); }
        public bool? AllCategoriesSelected { get => AllSelected(Categories); set => SelectAll(Categories, value); }
        public bool? AllColorsSelected { get => AllSelected(Colors); set => SelectAll(Colors, value); }
        public bool? AllGenresSelected { get => AllSelected(Genres); set => SelectAll(Genres, value); }
        public bool? AllSubCategoriesSelected { get => AllSelected(SubCategories); set => SelectAll(SubCategories, value); }

        /// <summary>
        /// Cleared and refilled in place, so anything bound to this collection sees the changes on
        /// the same instance.
        /// </summary>
        public ObservableCollection<CoordinationViewModel> Filtered { get; } = new();

        /// <summary>
        /// True while the search panel is closed, false while it is open, and null while it changes.
        /// </summary>
        public bool? IsCollapsed
        {
            get => _IsCollapsed;
            private set => SetProperty(ref _IsCollapsed, value);
        }

        public bool HidesSpoiler
        {
            get => _HidesSpoiler;
            set => SetProperty(ref _HidesSpoiler, value);
        }

        /// <summary>
        /// Returns void, so callers cannot await the transition.
        /// </summary>
        public async void ToggleIsCollapsed()
        {
            // Clicks are ignored while the value is null, so a second click during the 350 ms wait
            // does nothing.
            if (IsCollapsed is bool v)
            {
                IsCollapsed = null;
                // Example: a value of true becomes null here, and after the delay it becomes
                // false.
                await Task.Delay(350);
                IsCollapsed = !v;
            }
        }

        protected override async Task InitializeDataAsync()
        {
            // Page is cast to reach its HttpClient.
            _Data = await ((IndexPage)Page).Http.GetFromJsonAsync<Data>("data.json");
            // Find resolves each key against the downloaded lists. A key missing from its list
            // gives null, which IsVisible does not count as deselected. GenreColor is looked up by
            // the combined key "colour/genre".
            _Coordinations = _Data.Coordinations.Select(c => new CoordinationViewModel
            {
                PageViewModel = this,
                Chapter = Find(Chapters, c.Chapter),
                DirectoryNumber = c.DirectoryNumber,
                Name = c.Name,
                IsSpoiler = c.IsSpoiler,
                Items = c.Items.Select(e => new CoordinationItemViewModel
                {
                    ImageUrl = e.ImageUrl,
                    Rarity = Find(Rarities, e.Rarity),
                    Brand = Find(Brands, e.Brand),
                    Category = Find(Categories, e.Category),
                    Color = Find(Colors, e.Color),
                    Genre = Find(Genres, e.Genre),
                    SubCategory = Find(SubCategories, e.SubCategory),
                    GenreColor = Find(_Data.GenreColors, e.Color + "/" + e.Genre),
                }).ToList(),
            }).ToList();

            // Handlers attach once, after the lists are loaded and before the first Filter;
            // options added to a list later get no handler.
            Watch(Chapters, nameof(AllChaptersSelected));
            Watch(Brands, nameof(AllBrandsSelected));
            Watch(Rarities, nameof(AllRaritiesSelected));
            Watch(Categories, nameof(AllCategoriesSelected));
            Watch(Colors, nameof(AllColorsSelected));
            Watch(Genres, nameof(AllGenresSelected));
            Watch(SubCategories, nameof(AllSubCategoriesSelected));
            // All options start selected, so this first pass keeps every coordination that has at
            // least one item.
            Filter();
        }

        /// <summary>
        /// Any PropertyChanged from an option runs a full filter. In OptionViewModel only
        /// IsSelected raises it.
        /// </summary>
        private void Watch(IEnumerable<OptionViewModel> options, string allSelectedName)
        {
            foreach (var e in options)
            {
                e.PropertyChanged += (s, a) =>
                {
                    // Filter runs before the notification, so a render caused by the notification
                    // already sees the new list.
                    Filter();
                    RaisePropertyChanged(allSelectedName);
                };
            }
        }

        private void Filter()
        {
            Filtered.Clear();
            // Items hidden by the filter stay inside their coordination. Spoiler coordinations are
            // not dropped here; IsHidden deals with them.
            foreach (var c in _Coordinations.Where(c => c.Chapter.IsSelected && c.Items.Any(e => e.IsVisible)))
            {
                Filtered.Add(c);
            }
        }

        /// <summary>
        /// Gives the first option whose key is equal by ordinal comparison, or null when none
        /// matches.
        /// </summary>
        private static OptionViewModel Find(IEnumerable<OptionViewModel> options, string key)
            => options.FirstOrDefault(e => e.Key == key);

        /// <summary>
        /// Example: selections true and false give null, and all false gives false. An empty list
        /// gives true, because All holds when there is nothing to check.
        /// </summary>
        private static bool? AllSelected(IEnumerable<OptionViewModel> options)
            => options.All(e => e.IsSelected) ? true : options.Any(e => e.IsSelected) ? null : false;

        private static void SelectAll(IEnumerable<OptionViewModel> options, bool? value)
        {
            foreach (var e in options)
            {
                // Each option that changes fires its own handler, so Filter runs once per changed
                // option.
                e.IsSelected = value ?? e.IsSelected;
            }
        }

        /// <summary>
        /// These records give the shape of data.json as GetFromJsonAsync binds it. Item options
        /// stay as key strings until Find resolves them.
        /// </summary>
        private sealed record ItemData(string ImageUrl, string Rarity, string Brand, string Category, string Color, string Genre, string SubCategory);

        private sealed record CoordinationData(string Chapter, int DirectoryNumber, string Name, bool IsSpoiler, List<ItemData> Items);

        private sealed record Data(
            ObservableCollection<OptionViewModel> Chapters,
            ObservableCollection<OptionViewModel> Brands,
            ObservableCollection<OptionViewModel> Rarities,
            ObservableCollection<OptionViewModel> Categories,
            ObservableCollection<OptionViewModel> Colors,
            ObservableCollection<OptionViewModel> Genres,
            ObservableCollection<OptionViewModel> SubCategories,
            List<OptionViewModel> GenreColors,
            List<CoordinationData> Coordinations);
    }
}
