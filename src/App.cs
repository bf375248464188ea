/*
 * Sets up the root component: a Router that finds routable components in this assembly and renders
 * each matched route through a RouteView.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Shipwreck.PrimagiItems.Web
{
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
            // The Found fragment gets its own builder, so its sequence numbers start again at 0.
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(r => b =>
            {
                b.OpenComponent<RouteView>(0);
                b.AddAttribute(1, "RouteData", r);
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
