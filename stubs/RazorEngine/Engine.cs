// Stands in for RazorEngine.Engine of the RazorEngine template library: HtmlPdfGenerator stores the service it built in
// Engine.Razor and renders its report template through it.
using RazorEngine.Templating;

namespace RazorEngine
{
    public static class Engine
    {
        public static IRazorEngineService Razor { get; set; }
    }
}
