using System;

namespace Sydevan.Data.Dynamic
{
    /// <summary>
    /// Marks a property that may be left empty: its editor offers the empty choice.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AcceptNullAttribute : Attribute
    {
    }
}
