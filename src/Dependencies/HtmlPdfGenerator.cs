/*
 * Renders an embedded Razor template with a model into HTML, converts that HTML into an A4 PDF and
 * saves it to the given path, running optional callbacks before and after. The Razor engine
 * service is built on the first call, kept for the life of the instance and also assigned to the
 * process-wide Engine.Razor. Any exception, including one thrown by a callback, is logged and
 * reported as a false result instead of being rethrown.
 */
using Evvavan.Model.Extensions;
using log4net;
using PdfSharp;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;
using System;
using System.Reflection;
using TheArtOfDev.HtmlRenderer.PdfSharp;

namespace Evvavan.Dependencies
{
    public class HtmlPdfGenerator : IHtmlPdfGenerator
    {
        private ILog logger;
        /// <summary>
        /// Null until the first Generate call, then reused by every later call on this instance.
        /// </summary>
        private IRazorEngineService razorService;

        public HtmlPdfGenerator()
        {
            logger = LogManager.GetLogger("HtmlPdfGenerator");
        }

        public bool Generate(string template, object model, string outPath, Action prebuild = null, Action postbuild = null)
        {
            try
            {
                if (prebuild != null)
                    prebuild();

                // The template name gets a fixed prefix, so "Invoice" becomes the key
                // "Resources.Templates.Invoice", which the embedded-resource template manager
                // below resolves.
                var templatePath = $"Resources.Templates.{template}";
                // One engine service serves every report, so each template is compiled once.
                if (razorService == null)
                {
                    var ts = new TemplateServiceConfiguration();
                    // Embedded resources are looked up relative to the MainWindow type's assembly
                    // and namespace.
                    ts.TemplateManager = new EmbeddedResourceTemplateManager(typeof(MainWindow));
                    ts.DisableTempFileLocking = true;
                    razorService = RazorEngineService.Create(ts);
                }
                // Engine.Razor is static, so this replaces the engine for any other code in the
                // process that uses it.
                Engine.Razor = razorService;

                // The null model type lets RazorEngine take the type from the model; the compiled
                // template is cached under templatePath.
                var html = Engine.Razor.RunCompile(templatePath, null, model);

                // The third argument is the page margin applied on every side.
                var xDoc = PdfGenerator.GeneratePdf(html, PageSize.A4, 20);

                xDoc.Save(outPath);

                if (postbuild != null)
                    postbuild();

                return true;
            }
            catch (Exception ex)
            {
                logger.LogException(ex, "Generate");
                // A false result means nothing after the failing step ran, so postbuild is
                // skipped.
                return false;
            }
        }
    }
}
