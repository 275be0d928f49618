using System.Globalization;
using System.Windows.Controls;
using LayerManager.Helpers;

namespace LayerManagerUI.Helpers
{
    /// <summary>
    /// Accepts a value only when its whole text converts to the rule's type as DataHelpers.ConvertTo
    /// converts it; WPFHelper.GetValidationRuleFromType picks the rule by a column's data type.
    /// </summary>
    public abstract class TypeValidationRule : ValidationRule
    {
        protected abstract bool Converts(string text);

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = value?.ToString() ?? string.Empty;
            return Converts(text) ? ValidationResult.ValidResult : new ValidationResult(false, "'" + text + "' is not a valid value.");
        }
    }

    /// <summary>A number in the invariant culture, e.g. "1.5".</summary>
    public class DoubleValidationRule : TypeValidationRule
    {
        protected override bool Converts(string text) => text.ToNullableDouble() != null;
    }

    /// <summary>A whole number, e.g. "12".</summary>
    public class IntegerValidationRule : TypeValidationRule
    {
        protected override bool Converts(string text) => text.ToNullableInt() != null;
    }

    /// <summary>One of the words DataHelpers reads as true or false (yes, no, true, false, ja, nein, ...).</summary>
    public class BoolValidationRule : TypeValidationRule
    {
        protected override bool Converts(string text) => text.IsBool();
    }

    /// <summary>An object id, e.g. "0f8fad5b-d9cb-469f-a165-70867728950e".</summary>
    public class GuidValidationRule : TypeValidationRule
    {
        protected override bool Converts(string text) => text.IsGuid();
    }

    /// <summary>Every text converts to a string.</summary>
    public class StringValidationRule : TypeValidationRule
    {
        protected override bool Converts(string text) => true;
    }
}
