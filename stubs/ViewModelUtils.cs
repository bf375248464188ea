// Stand-in for the view model part of Shipwreck.ViewModelUtils, which cannot be had here:
// only the members that this app calls, written from their callers.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Shipwreck.ViewModelUtils.Components;

namespace Shipwreck.ViewModelUtils
{
    public abstract class ObservableModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }
    }

    public abstract class FrameworkPageViewModel : ObservableModel
    {
        private bool _IsInitialized;

        protected FrameworkPageViewModel(FrameworkPageBase page)
            => Page = page;

        public FrameworkPageBase Page { get; }

        public bool IsInitialized
        {
            get => _IsInitialized;
            private set => SetProperty(ref _IsInitialized, value);
        }

        public async Task InitializeAsync()
        {
            await InitializeDataAsync();
            IsInitialized = true;
        }

        protected abstract Task InitializeDataAsync();
    }
}
