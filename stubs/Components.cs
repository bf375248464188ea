// Stand-in for the components of Shipwreck.ViewModelUtils, which cannot be had here:
// only the members that this app calls, written from their callers.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Shipwreck.ViewModelUtils.Components
{
    public abstract class FrameworkPageBase : ComponentBase
    {
        private bool _RenderRequested;

        public FrameworkPageViewModel DataContext { get; private set; }

        /// <summary>
        /// When false, the page renders only when its DataContext raises PropertyChanged.
        /// </summary>
        protected virtual bool ImplicitRender
            => true;

        protected abstract FrameworkPageViewModel GetOrCreateDataContext();

        protected override Task OnInitializedAsync()
        {
            DataContext = GetOrCreateDataContext();
            DataContext.PropertyChanged += (s, e) =>
            {
                _RenderRequested = true;
                InvokeAsync(StateHasChanged);
            };
            return DataContext.InitializeAsync();
        }

        protected override bool ShouldRender()
        {
            var r = ImplicitRender || _RenderRequested;
            _RenderRequested = false;
            return r;
        }
    }

    /// <summary>
    /// Renders ChildContent again whenever the observed object raises CollectionChanged, or
    /// PropertyChanged where it has no CollectionChanged.
    /// </summary>
    public abstract class ScopeBase : ComponentBase, IDisposable
    {
        private object _Observed;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected abstract object Observed { get; }

        protected override void OnParametersSet()
        {
            Dispose();
            _Observed = Observed;
            if (_Observed is INotifyCollectionChanged c)
            {
                c.CollectionChanged += OnChanged;
            }
            else if (_Observed is INotifyPropertyChanged p)
            {
                p.PropertyChanged += OnChanged;
            }
        }

        private void OnChanged(object sender, EventArgs e)
            => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
            => builder.AddContent(0, ChildContent);

        public void Dispose()
        {
            if (_Observed is INotifyCollectionChanged c)
            {
                c.CollectionChanged -= OnChanged;
            }
            else if (_Observed is INotifyPropertyChanged p)
            {
                p.PropertyChanged -= OnChanged;
            }
        }
    }

    public class ListScope<T> : ScopeBase
    {
        [Parameter]
        public IList Source { get; set; }

        protected override object Observed
            => Source;
    }

    public class DataContextScope : ScopeBase
    {
        [Parameter]
        public object DataContext { get; set; }

        protected override object Observed
            => DataContext;
    }

    /// <summary>
    /// A checkbox bound either through IsChecked or through NullableIsChecked, where null is shown
    /// as indeterminate.
    /// </summary>
    public class Checkbox : ComponentBase
    {
        private ElementReference _Input;

        [Inject]
        public IJSRuntime JS { get; set; }

        [Parameter]
        public bool IsChecked { get; set; }

        [Parameter]
        public Action<bool> IsCheckedChanged { get; set; }

        [Parameter]
        public bool? NullableIsChecked { get; set; }

        [Parameter]
        public Action<bool?> NullableIsCheckedChanged { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        private bool IsNullable
            => NullableIsCheckedChanged != null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.OpenElement(1, "input");
            builder.AddAttribute(2, "type", "checkbox");
            builder.AddAttribute(3, "checked", IsNullable ? NullableIsChecked == true : IsChecked);
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
            builder.AddElementReferenceCapture(5, e => _Input = e);
            builder.CloseElement();
            builder.AddContent(6, ChildContent);
            builder.CloseElement();
        }

        private void OnChange(ChangeEventArgs e)
        {
            var v = (bool)e.Value;
            if (IsNullable)
            {
                NullableIsCheckedChanged(v);
            }
            else
            {
                IsCheckedChanged(v);
            }
        }

        // HTML has no attribute for the indeterminate state, so the DOM property is set directly.
        protected override Task OnAfterRenderAsync(bool firstRender)
            => IsNullable ? JS.InvokeVoidAsync("Reflect.set", _Input, "indeterminate", NullableIsChecked == null).AsTask() : Task.CompletedTask;
    }
}
