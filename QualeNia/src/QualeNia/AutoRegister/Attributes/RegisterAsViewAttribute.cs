/*
 * Marks a class as a view, optionally paired with a view model type, which is otherwise null.
 */
using System;

namespace QualeNia.AutoRegister.Attributes;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class RegisterAsViewAttribute : Attribute
{
    public RegisterAsViewAttribute(Type? viewModelType = null)
    {
        ViewModelType = viewModelType;
    }

    public Type? ViewModelType { get; }
}
