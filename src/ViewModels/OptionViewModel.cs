using Shipwreck.ViewModelUtils;

namespace Shipwreck.PrimagiItems.Web.ViewModels
{
    /// <summary>
    /// An entry of the data file's option lists: a chapter, brand, rarity, category, colour,
    /// genre, taste or genre-colour image.
    /// </summary>
    public sealed class OptionViewModel : ObservableModel
    {
        private bool _IsSelected = true;

        public string Key { get; set; }

        public string Value { get; set; }

        public string ImageUrl { get; set; }

        public bool IsSelected
        {
            get => _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }
    }
}
