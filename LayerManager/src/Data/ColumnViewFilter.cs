/*
 * Holds one condition on a column (the operand that joins it to the previous condition, a
 * comparison function and a value) and renders it as expression text. ColumnViewFilterList joins
 * these in order and omits the operand of the first one. SetFilterFunction and SetFilterOperand
 * read symbol or enum-name text back into the enums. Copy duplicates a filter, either keeping its
 * id or giving it a new one.
 */
using System;
using System.Globalization;

namespace LayerManager.Data
{
    public class ColumnViewFilter
    {
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public FilterOperand OperandValue { get; set; }
        public string Name { get; set; }
        public FilterFunction FunctionValue { get; set; }
        public string Value { get; set; }
        public ColumnViewFilter(string name)
        {
            Name = name;
            OperandValue = FilterOperand.AND;
            FunctionValue = FilterFunction.Equal;
            Value = string.Empty;
        }
        public string GetFilterExpression(bool includeOperand)
        {
            // The operand is the enum name itself, so the output reads "AND" or "OR" in upper
            // case.
            string operand = OperandValue.ToString();
            var functionString = GetFilterFunctionString(FunctionValue);
            if (functionString == null) return string.Empty;
            var filterValue = GetFilterValue(Value, FunctionValue);
            // Example: Name "Owner", Equal, Value "a'b", includeOperand true: the quote is doubled
            // to "a''b", filter becomes "Owner = 'a''b'" and the result is "AND Owner = 'a''b'".
            var filter = Name + " " + functionString + " '" + filterValue + "'";
            // ">", "<", ">=" and "<=", offered for number columns only, compare numbers: the column
            // "#Name" that ViewTable.FilterTable adds; a value that is no number keeps no row.
            if (FunctionValue >= FilterFunction.GreaterThan && FunctionValue <= FilterFunction.SmallerEqualThan)
                filter = double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? "[#" + Name + "] " + functionString + " " + number.ToString(CultureInfo.InvariantCulture) : "FALSE";
            // Example: Name "Size", GreaterThan, Value "1e3" parses to 1000 and gives "[#Size] >
            // 1000"; Value "2,5" does not parse with the invariant culture and these styles, so
            // the filter becomes "FALSE".
            return includeOperand ? operand + " " + filter : filter;
        }
        private string GetFilterValue(string value, FilterFunction functionValue)
        {
            // Apostrophes are doubled so that a value containing one stays inside the quoted
            // literal; a null value passes through as null and ends up as an empty literal.
            value = value?.Replace("'", "''");
            if (functionValue == FilterFunction.Contains || functionValue == FilterFunction.ContainsNot)
                return "%" + value + "%";
            return value;
        }
        internal string GetFilterFunctionString(FilterFunction filterFunction)
        {
            if (filterFunction == FilterFunction.Equal) return "=";
            if (filterFunction == FilterFunction.NotEqual) return "<>";
            if (filterFunction == FilterFunction.GreaterThan) return ">";
            if (filterFunction == FilterFunction.SmallerThan) return "<";
            if (filterFunction == FilterFunction.GreaterEqualThan) return ">=";
            if (filterFunction == FilterFunction.SmallerEqualThan) return "<=";
            if (filterFunction == FilterFunction.Contains) return "like";
            if (filterFunction == FilterFunction.ContainsNot) return "not like";
            // Any function not listed yields an empty string, and GetFilterExpression then
            // produces a filter with no operator between name and value.
            return string.Empty;
        }
        internal void SetFilterFunction(string filterFunction)
        {
            // Accepts either the symbol or the enum name. The checks are independent, but the
            // strings differ, so at most one of them matches; text that matches none leaves
            // FunctionValue unchanged.
            if (filterFunction == "=" || filterFunction == FilterFunction.Equal.ToString()) FunctionValue = FilterFunction.Equal;
            if (filterFunction == "!=" || filterFunction == FilterFunction.NotEqual.ToString()) FunctionValue = FilterFunction.NotEqual;
            if (filterFunction == ">" || filterFunction == FilterFunction.GreaterThan.ToString()) FunctionValue = FilterFunction.GreaterThan;
            if (filterFunction == "<" || filterFunction == FilterFunction.SmallerThan.ToString()) FunctionValue = FilterFunction.SmallerThan;
            if (filterFunction == ">=" || filterFunction == FilterFunction.GreaterEqualThan.ToString()) FunctionValue = FilterFunction.GreaterEqualThan;
            if (filterFunction == "<=" || filterFunction == FilterFunction.SmallerEqualThan.ToString()) FunctionValue = FilterFunction.SmallerEqualThan;
            if (filterFunction == "like" || filterFunction == FilterFunction.Contains.ToString()) FunctionValue = FilterFunction.Contains;
            if (filterFunction == "not like" || filterFunction == FilterFunction.ContainsNot.ToString()) FunctionValue = FilterFunction.ContainsNot;
        }
        internal void SetFilterOperand(string operand)
        {
            // Takes lower-case "and"/"or" or the enum names "AND"/"OR"; anything else, including
            // "And", leaves OperandValue as it was.
            if (operand == "and" || operand == FilterOperand.AND.ToString()) OperandValue = FilterOperand.AND;
            if (operand == "or" || operand == FilterOperand.OR.ToString()) OperandValue = FilterOperand.OR;
        }
        public ColumnViewFilter Copy(bool fullCopy)
        {
            var newFilter = new ColumnViewFilter(Name)
            {
                OperandValue = OperandValue,
                FunctionValue = FunctionValue,
                Value = Value,
            };
            // A full copy keeps the id. Otherwise a new id is needed so the copy can join the same
            // list, because ColumnViewFilterList.Add skips ids it already holds.
            newFilter.Id = fullCopy ? Id : Guid.NewGuid();
            return newFilter;
        }
    }
}
