// Stands in for RazorEngine.Templating (RazorEngineService, IRazorEngineService, EmbeddedResourceTemplateManager) of the
// RazorEngine template library: HtmlPdfGenerator renders "Resources.Templates.<name>", an embedded .cshtml resource next
// to MainWindow, with RunCompile(name, null, model). Rendering is handed on to RazorLight.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using RazorEngine.Configuration;
using RazorLight;

namespace RazorEngine.Templating
{
    public interface IRazorEngineService
    {
        /// <summary>Compiles (once per name) and renders the named template with the model. The model's type comes from the
        /// template's @model line (RazorLight), so modelType may be null.</summary>
        string RunCompile(string name, Type modelType, object model);
    }

    /// <summary>Finds templates among the embedded resources of rootType's assembly, named relative to rootType's namespace.</summary>
    public class EmbeddedResourceTemplateManager
    {
        public EmbeddedResourceTemplateManager(Type rootType)
        {
            RootType = rootType ?? throw new ArgumentNullException(nameof(rootType));
        }

        internal Type RootType { get; }

        /// <summary>Returns the template text of name, tried as given and with ".cshtml" appended.</summary>
        internal string Resolve(string name)
        {
            var assembly = RootType.Assembly;
            var baseName = string.IsNullOrEmpty(RootType.Namespace) ? name : RootType.Namespace + "." + name;
            foreach (var resource in new[] { baseName, baseName + ".cshtml" })
            {
                using (var stream = assembly.GetManifestResourceStream(resource))
                {
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                            return reader.ReadToEnd();
                }
            }
            throw new InvalidOperationException($"No embedded template '{baseName}' (or '{baseName}.cshtml') in {assembly.GetName().Name}.");
        }
    }

    public static class RazorEngineService
    {
        public static IRazorEngineService Create(TemplateServiceConfiguration config) => new RazorLightService(config);

        private class RazorLightService : IRazorEngineService
        {
            private readonly TemplateServiceConfiguration config;
            private RazorLightEngine engine;

            public RazorLightService(TemplateServiceConfiguration config)
            {
                this.config = config ?? throw new ArgumentNullException(nameof(config));
            }

            public string RunCompile(string name, Type modelType, object model)
            {
                var manager = config.TemplateManager ?? throw new InvalidOperationException("No TemplateManager configured.");
                if (engine == null)
                {
                    engine = new RazorLightEngineBuilder()
                        .UseEmbeddedResourcesProject(manager.RootType)
                        .SetOperatingAssembly(manager.RootType.Assembly)
                        .ExcludeAssemblies(Unloadable(manager.RootType.Assembly))
                        .UseMemoryCachingProvider()
                        .Build();
                }
                var cached = engine.Handler.Cache.RetrieveTemplate(name);
                var source = cached.Success ? null : manager.Resolve(name);
                // RazorLight is async; run it off the caller's (UI) synchronization context and wait for it.
                return Task.Run(() => cached.Success
                    ? engine.RenderTemplateAsync(cached.Template.TemplatePageFactory(), model)
                    : engine.CompileRenderStringAsync(name, source, model)).GetAwaiter().GetResult();
            }

            // RazorLight loads every assembly the root assembly references, directly or not, to compile against; those
            // that are not there (WPF under Mono) would stop it, so they are left out.
            private static string[] Unloadable(Assembly root)
            {
                var seen = new HashSet<string>();
                var missing = new List<string>();
                var todo = new Stack<Assembly>(new[] { root });
                while (todo.Count > 0)
                    foreach (var reference in todo.Pop().GetReferencedAssemblies())
                        if (seen.Add(reference.FullName))
                            try { todo.Push(Assembly.Load(reference)); }
                            catch (Exception) { missing.Add(reference.Name); }
                return missing.ToArray();
            }
        }
    }
}
