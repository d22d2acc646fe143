// Заглушка ReactiveUI.Fody (не раздаётся): атрибут; вплетает его PropertyChanged.Fody.
using System;

namespace ReactiveUI.Fody.Helpers
{
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
