/*
 * Marks a class for service registration with a lifetime, Transient by default, and the interface
 * types to register it under; subclasses do not inherit the mark.
 */
using System;

namespace QualeNia.AutoRegister.Attributes;


[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class RegisterAsServiceAttribute : Attribute
{
    /// <summary>
    /// 标记为服务类型
    /// </summary>
    /// <param name="lifetime">服务生命周期</param>
    /// <param name="interfaceTypes">注册的接口类型，如果为null则注册为直接类型</param>
    public RegisterAsServiceAttribute(Lifetime lifetime = Lifetime.Transient, params Type[] interfaceTypes)
    {
        Lifetime = lifetime;
        // Passing no interface types gives an empty array here, not null.
        InterfaceTypes = interfaceTypes;
    }

    /// <summary>
    /// 服务生命周期
    /// </summary>
    public Lifetime Lifetime { get; }

    /// <summary>
    /// 要注册的接口类型
    /// </summary>
    public Type[] InterfaceTypes { get; }
}
