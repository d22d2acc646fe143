// Заглушка ReactiveUI.Fody (не раздаётся): атрибут; вплетает его PropertyChanged.Fody.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
