namespace ASMS2.BO.Validation
{
    /// <summary>A check of a property's value, as data modelling builds, stores and reads it.</summary>
    public abstract class BaseValidator
    {
        protected BaseValidator(Property property)
        {
            Property = property;
        }

        public Property Property { get; }
    }

    public class RequiredValidator : BaseValidator
    {
        public RequiredValidator(Property property) : base(property)
        {
        }
    }

    /// <summary>A number within From and To (invariant culture text; an empty bound is open).</summary>
    public class RangeValidator : BaseValidator
    {
        public RangeValidator(Property property) : base(property)
        {
        }

        public string From { get; set; }

        public string To { get; set; }
    }

    /// <summary>A text of Min to Max characters (0: no bound).</summary>
    public class LengthValidator : BaseValidator
    {
        public LengthValidator(Property property) : base(property)
        {
        }

        public int Min { get; set; }

        public int Max { get; set; }
    }

    /// <summary>A text that the regular expression Pattern matches whole.</summary>
    public class PatternValidator : BaseValidator
    {
        public PatternValidator(Property property) : base(property)
        {
        }

        public string Pattern { get; set; }
    }

    /// <summary>A value for which the criteria Script, over the value as [Value], is true.</summary>
    public class ScriptValidator : BaseValidator
    {
        public ScriptValidator(Property property) : base(property)
        {
        }

        public string Script { get; set; }
    }
}
