/*
 * Marks a class with an optional Key and Shortcut, both null unless set.
 */
using System;

namespace QualeNia.AutoRegister.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAsCommandAttribute : Attribute
    {
        public string? Key { get; set; }
        public string? Shortcut { get; set; }
        public RegisterAsCommandAttribute()
        {
        }
    }
}
