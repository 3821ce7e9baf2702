using QualeNia.AutoRegister;
using QualeNia.AutoRegister.Attributes;
using Scada.Web.Services.Shared;

namespace SelroTor.SchemeEditor
{
    /// <summary>
    /// The reader of the view tree and scheme files that the scheme editor resolves as ViewBuilder; the
    /// web back end reads the deployed views through the same class.
    /// </summary>
    [RegisterAsService(Lifetime.Singleton, typeof(ViewBuilder))]
    public class SchemeViewBuilder : ViewBuilder
    {
    }
}
