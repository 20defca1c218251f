using System;

namespace Evvavan.Dependencies
{
    public interface IHtmlPdfGenerator
    {
        /// <summary>
        /// Generates PDF file from a <paramref name="template"/>.
        /// </summary>
        /// <param name="template">A template which will be used in filling data.</param>
        /// <param name="model">The model.</param>
        /// <param name="outPath">Output location of final PDF.</param>
        /// <param name="prebuild">Gets called before the PDF generation.</param>
        /// <param name="postbuild">Gets called after the PDF generation</param>
        bool Generate(string template, object model, string outPath, Action prebuild = null,
            Action postbuild = null);
    }
}
