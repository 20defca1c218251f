// Stands in for RazorEngine.Configuration.TemplateServiceConfiguration of the RazorEngine template library:
// HtmlPdfGenerator sets the template manager (embedded resources) and DisableTempFileLocking before creating the service.
using RazorEngine.Templating;

namespace RazorEngine.Configuration
{
    public class TemplateServiceConfiguration
    {
        public EmbeddedResourceTemplateManager TemplateManager { get; set; }

        /// <summary>Kept for the callers; RazorLight compiles in memory, so there are no temporary files to lock.</summary>
        public bool DisableTempFileLocking { get; set; }
    }
}
