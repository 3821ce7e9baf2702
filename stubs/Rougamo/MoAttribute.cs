// Stand-in for the Rougamo AOP library: the attribute base class and the method context. No weaver is served,
// so attributes deriving from MoAttribute are not woven into the methods they mark and their hooks do not run
// on their own.
using System.Reflection;

namespace Rougamo
{
    /// <summary>
    /// Base of method-interception attributes; each hook does nothing unless overridden.
    /// </summary>
    public abstract class MoAttribute : Attribute
    {
        public virtual void OnEntry(Context.MethodContext context)
        {
        }

        public virtual void OnSuccess(Context.MethodContext context)
        {
        }

        public virtual void OnException(Context.MethodContext context)
        {
        }

        public virtual void OnExit(Context.MethodContext context)
        {
        }
    }
}

namespace Rougamo.Context
{
    /// <summary>
    /// The intercepted call.
    /// </summary>
    public class MethodContext
    {
        public MethodContext(MethodBase method)
        {
            Method = method;
        }

        public MethodBase Method { get; }
    }
}
