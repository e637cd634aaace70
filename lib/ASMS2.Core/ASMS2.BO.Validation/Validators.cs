using System;
using System.Globalization;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;

namespace ASMS2.BO.Validation
{
    /// <summary>A check of a property's value: Validate gives the message of a failing value, null for a passing one.</summary>
    public abstract class BaseValidator
    {
        protected BaseValidator(Property property)
        {
            Property = property;
        }

        public Property Property { get; }

        public abstract string Validate(object value);

        protected static bool IsEmpty(object value)
        {
            return value == null || value == DBNull.Value || value is string text && string.IsNullOrWhiteSpace(text);
        }
    }

    public class RequiredValidator : BaseValidator
    {
        public RequiredValidator(Property property) : base(property)
        {
        }

        public override string Validate(object value)
        {
            return IsEmpty(value) ? $"{Property.Name} is required." : null;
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

        public override string Validate(object value)
        {
            if (IsEmpty(value))
            {
                return null;
            }
            decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(From) && number < decimal.Parse(From, CultureInfo.InvariantCulture)
                || !string.IsNullOrEmpty(To) && number > decimal.Parse(To, CultureInfo.InvariantCulture))
            {
                return $"{Property.Name} must be between {From} and {To}.";
            }
            return null;
        }
    }

    /// <summary>A text of Min to Max characters (0: no bound).</summary>
    public class LengthValidator : BaseValidator
    {
        public LengthValidator(Property property) : base(property)
        {
        }

        public int Min { get; set; }

        public int Max { get; set; }

        public override string Validate(object value)
        {
            int length = IsEmpty(value) ? 0 : value.ToString().Length;
            if (length < Min || Max > 0 && length > Max)
            {
                return $"{Property.Name} must have {Min} to {Max} characters.";
            }
            return null;
        }
    }

    /// <summary>A text that the regular expression Pattern matches whole.</summary>
    public class PatternValidator : BaseValidator
    {
        public PatternValidator(Property property) : base(property)
        {
        }

        public string Pattern { get; set; }

        public override string Validate(object value)
        {
            if (IsEmpty(value) || Regex.IsMatch(value.ToString(), "^(?:" + Pattern + ")$"))
            {
                return null;
            }
            return $"{Property.Name} does not match {Pattern}.";
        }
    }

    /// <summary>A value for which the criteria Script, over the value as [Value], is true.</summary>
    public class ScriptValidator : BaseValidator
    {
        public ScriptValidator(Property property) : base(property)
        {
        }

        public string Script { get; set; }

        public override string Validate(object value)
        {
            object result = CriteriaOperator.Parse(Script).Evaluate(name => "Value".Equals(name, StringComparison.OrdinalIgnoreCase) ? value : null);
            return true.Equals(result) ? null : $"{Property.Name} does not meet {Script}.";
        }
    }
}
