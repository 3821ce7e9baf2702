// Stand-in for Natasha: preheating the default domain, load contexts with their references, and the
// assembly builder compiling C# scripts with Roslyn into a load context.
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

/// <summary>
/// Creates the load contexts that compiled assemblies are loaded into.
/// </summary>
public class NatashaDomainCreator
{
    public virtual AssemblyLoadContext CreateDomain(string name) => new(name);
}

public static class NatashaManagement
{
    internal static NatashaDomainCreator DomainCreator { get; private set; }

    /// <summary>
    /// Prepares the default load context: the platform's and the application's assemblies as
    /// references and the namespaces of the loaded ones as usings. Later calls do nothing.
    /// </summary>
    public static void Preheating<TCreator>() where TCreator : NatashaDomainCreator, new()
    {
        lock (typeof(NatashaManagement))
        {
            if (DomainCreator != null)
                return;

            var context = new NatashaLoadContext(AssemblyLoadContext.Default);
            foreach (string path in ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator))
                context.AddReferences(AssemblyName.GetAssemblyName(path), MetadataReference.CreateFromFile(path));

            foreach (Assembly assembly in AssemblyLoadContext.Default.Assemblies.Where(a => context.References.ContainsKey(a.GetName().Name)))
            {
                try
                {
                    context.Usings.UnionWith(assembly.GetExportedTypes().Select(t => t.Namespace).Where(n => n != null));
                }
                catch (Exception)
                {
                    // An assembly whose types cannot all be loaded gives no usings.
                }
            }

            NatashaLoadContext.DefaultContext = context;
            DomainCreator = new TCreator();
        }
    }
}

/// <summary>
/// A load context with the references that scripts compiled for it get.
/// </summary>
public class NatashaLoadContext(AssemblyLoadContext domain)
{
    internal static NatashaLoadContext DefaultContext { get; set; }

    public AssemblyLoadContext Domain { get; } = domain;
    internal Dictionary<string, MetadataReference> References { get; } = [];
    internal HashSet<string> Usings { get; } = [];

    /// <summary>
    /// Adds the reference of the assembly, replacing any of the same name.
    /// </summary>
    public void AddReferences(AssemblyName assemblyName, MetadataReference reference)
    {
        lock (References)
            References[assemblyName.Name] = reference;
    }
}

public class NatashaCompilationLog(string assemblyName, IEnumerable<Diagnostic> diagnostics)
{
    public bool HasError { get; } = diagnostics.Any(d => d.Severity == DiagnosticSeverity.Error);
    public IReadOnlyList<Diagnostic> Diagnostics { get; } = diagnostics.ToList();

    public override string ToString() =>
        $"{assemblyName}: {(HasError ? "compilation failed" : "compiled")}" +
        string.Concat(Diagnostics.Where(d => d.Severity >= DiagnosticSeverity.Warning).Select(d => Environment.NewLine + d));
}

public class NatashaException(string message, IReadOnlyList<Diagnostic> diagnostics) : Exception(message)
{
    public IReadOnlyList<Diagnostic> Diagnostics { get; } = diagnostics;
}

/// <summary>
/// Compiles the added scripts into one assembly loaded into the builder's load context.
/// </summary>
public class AssemblyCSharpBuilder(string assemblyName)
{
    private readonly List<string> scripts = [];
    private bool smartMode;
    private NatashaException exception;

    public string AssemblyName { get; } = assemblyName;
    public NatashaLoadContext LoadContext { get; private set; }
    public event Action<NatashaCompilationLog> LogCompilationEvent;

    private static NatashaLoadContext DefaultContext => NatashaLoadContext.DefaultContext ??
        throw new InvalidOperationException("NatashaManagement.Preheating has not been called.");

    public AssemblyCSharpBuilder UseDefaultLoadContext()
    {
        LoadContext = DefaultContext;
        return this;
    }

    /// <summary>
    /// Uses a new load context of its own.
    /// </summary>
    public AssemblyCSharpBuilder UseRandomLoadContext()
    {
        LoadContext = new NatashaLoadContext(NatashaManagement.DomainCreator.CreateDomain("Natasha" + Guid.NewGuid().ToString("N")));
        return this;
    }

    /// <summary>
    /// Compiles with the default context's references and usings besides the builder's context's.
    /// </summary>
    public AssemblyCSharpBuilder UseSmartMode()
    {
        smartMode = true;
        return this;
    }

    public AssemblyCSharpBuilder Add(string script)
    {
        scripts.Add(script);
        return this;
    }

    /// <summary>
    /// Gets the error of the last compilation, or null.
    /// </summary>
    public NatashaException GetException() => exception;

    public Assembly GetAssembly()
    {
        NatashaLoadContext context = LoadContext ?? UseRandomLoadContext().LoadContext;
        var references = new Dictionary<string, MetadataReference>();
        var usings = new HashSet<string>();
        foreach (NatashaLoadContext source in smartMode ? new[] { DefaultContext, context }.Distinct() : [context])
        {
            lock (source.References)
            {
                foreach (var (name, reference) in source.References)
                    references[name] = reference;
            }
            usings.UnionWith(source.Usings);
        }

        var parseOptions = new CSharpParseOptions(LanguageVersion.Latest);
        var trees = scripts.Select(s => CSharpSyntaxTree.ParseText(s, parseOptions)).ToList();
        if (usings.Count > 0)
            trees.Add(CSharpSyntaxTree.ParseText(string.Concat(usings.Select(u => $"global using {u};\n")), parseOptions));

        CSharpCompilation compilation = CSharpCompilation.Create(AssemblyName, trees, references.Values,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        using var stream = new MemoryStream();
        var result = compilation.Emit(stream);
        var log = new NatashaCompilationLog(AssemblyName, result.Diagnostics);
        LogCompilationEvent?.Invoke(log);

        if (!result.Success)
        {
            exception = new NatashaException(log.ToString(), log.Diagnostics);
            throw exception;
        }

        exception = null;
        stream.Position = 0;
        return context.Domain.LoadFromStream(stream);
    }
}
