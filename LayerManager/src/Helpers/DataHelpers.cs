/*
 * Converts between the text kept in data tables and typed values such as Color, bool, Guid, int
 * and double, giving defaults for blank input, and handles ';'-separated string lists. ConvertTo
 * dispatches on the target type to the To* parsers, while ConvertToString and
 * ConvertToDataTableString go the other way. ConcatToString and ToList<T> join and split the lists
 * that both directions share. CheckSingleNaming finds a free name by appending numbers, and
 * GetTransformedRowValues uses the list and number helpers to format one DataRow for output.
 */
using LayerManager.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace LayerManager.Helpers
{
    public static class DataHelpers // extension methods
    {   
        /// <summary>
        /// Separator of every string list here unless a caller passes another. ToList&lt;T&gt; of a
        /// cell and ConcatToString must agree on it, or a list reads as one entry.
        /// </summary>
        private const char ListSeparator = ';';
        #region NaN/Format Checks
        /// <summary>
        /// Checks whether the text is one of the recognized yes or no words, in German or English
        /// and in any case. Both groups give true, so "nein" passes and "maybe" does not. A null
        /// string throws on ToUpper.
        /// </summary>
        internal static bool IsBool(this string str)
        {
            string s = str.ToUpper();

            if (s == "JA" || s == "WAHR" || s == "YES" || s == "TRUE")
                return true;

            else if (s == "NEIN" || s == "FALSCH" || s == "NO" || s == "FALSE")
                return true;

            return false;
        }
        internal static bool IsGuid(this string str)
        {
            Guid guid;
            return Guid.TryParse(str, out guid);
        }
        /// <summary>
        /// Parses with invariant culture, so "1.5" counts as a number on every machine while "1,5"
        /// does not.
        /// </summary>
        internal static bool IsDoubleNumber(this string text)
        {
            double num;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
        }
        /// <summary>
        /// Uses float styles, so signed and exponent forms such as "-3" or "1e3" pass when the
        /// value fits in an int, while "1.5" fails.
        /// </summary>
        internal static bool IsNaturalNumber(this string text)
        {
            int num;
            return int.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
        }
        /// <summary>
        /// True only for exactly four dash-separated groups of four characters each, e.g.
        /// "AB12-CD34-EF56-GH78". The characters themselves are not checked, and five groups or a
        /// group of three fail.
        /// </summary>
        internal static bool IsKey(this string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return false;

            string[] splitted = key.Split('-');
            if (splitted == null || splitted.Length != 4)
                return false;

            foreach (string s in splitted)
                if (s.Length != 4)
                    return false;

            return true;
        }
        #endregion

        #region type conversion
        /// <summary>
        /// Null and DBNull give the type's default, as blank text does, so a database null reads
        /// like an empty cell.
        /// </summary>
        internal static object ConvertTo(this object value, Type type)
        {
            if (value == null || value == DBNull.Value)
                return GetDefault(type);


            // Any non-null object goes through its string form; a Color gives the "r,g,b" form
            // ToColor expects.
            return ConvertTo(value.ConvertToString(), type);
        }
        /// <summary>
        /// Picks a parser by exact target type. Blank text gives GetDefault, which is null for the
        /// nullable types. Any type not listed gives null, which ToList&lt;T&gt; then skips.
        /// </summary>
        internal static object ConvertTo(this string value, Type type)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return GetDefault(type);
            }

            if (type == typeof(Color))
                return value.ToColor();

            if (type == typeof(bool))
                return value.ToBool();

            if (type == typeof(Guid))
                return value.ToGuid();

            if (type == typeof(string))
                return value;

            if (type == typeof(int))
                return value.ToInt();

            if (type == typeof(double))
                return value.ToDouble();

            if (type == typeof(bool?))
                return value.ToNullableBool();

            if (type == typeof(int?))
                return value.ToNullableInt();

            if (type == typeof(double?))
                return value.ToNullableDouble();

            return null;
        }
        /// <summary>
        /// Same conversion, but a null result can be turned into DBNull.Value so that a missing
        /// value is written as a database null.
        /// </summary>
        internal static object ConvertTo(this string value, Type type, bool useDBNull)
        {
            object obj = ConvertTo(value, type);

            if (obj == null)
                return useDBNull ? DBNull.Value : null;
            else return obj;

        }
        /// <summary>
        /// Fallback for blank or null input: black, false, Guid.Empty, "", 0 or 0.0. Nullable and
        /// all other types get null.
        /// </summary>
        internal static object GetDefault(Type t)
        {
            if (t == typeof(Color))
                return Color.Black;

            if (t == typeof(bool))
                return false;

            if (t == typeof(Guid))
                return Guid.Empty;

            if (t == typeof(string))
                return string.Empty;

            if (t == typeof(int))
                return 0;

            if (t == typeof(double))
                return 0.0;

            else return null;
        }
        /// <summary>
        /// Unparseable text leaves the out value at Guid.Empty, so a failure and an empty id look
        /// alike.
        /// </summary>
        internal static Guid ToGuid(this string s)
        {
            Guid ret;
            Guid.TryParse(s, out ret);
            return ret;
        }
        /// <summary>
        /// Expects "r,g,b" as written by ToRGBString. Non-numeric parts, fewer than three parts or
        /// values outside 0..255 are caught and give black.
        /// </summary>
        internal static Color ToColor(this string s)
        {
            Color color = Color.Black;
            if (!string.IsNullOrEmpty(s))
            {
                string[] strings = s.Split(',');
                try
                {
                    // int.Parse allows surrounding spaces, so "10, 20, 30" works. Parts after the
                    // third are ignored, so "10,20,30,40" still gives red 10, green 20, blue 30.
                    var numbers = strings.Select(item => int.Parse(item)).ToArray();
                    color = Color.FromArgb(numbers[0], numbers[1], numbers[2]);
                }
                catch { }
            }
            return color;
        }
        /// <summary>
        /// Only the yes words give true; the no words and any unknown text give false.
        /// ToNullableBool, by contrast, keeps unknown text apart as null. A null string throws.
        /// </summary>
        internal static bool ToBool(this string s)
        {
            string str = s.ToUpper();

            if (str == "JA" || str == "WAHR" || str == "YES" || str == "TRUE")
                return true;

            else return false;
        }
        internal static int ToInt(this string s)
        {
            int n;
            int.TryParse(s, out n);
            return n;
        }
        /// <summary>
        /// Invariant culture with float style. Unparseable text gives 0.0, so callers that must
        /// tell 0 from bad input check IsDoubleNumber first, as GetTransformedRowValues does.
        /// </summary>
        internal static double ToDouble(this string s)
        {
            double d;
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return d;
        }
        internal static bool? ToNullableBool(this string s)
        {
            string str = s.ToUpper();

            if (str == "JA" || str == "WAHR" || str == "YES" || str == "TRUE")
                return true;

            else if (str == "NEIN" || str == "FALSCH" || str == "NO" || str == "FALSE")
                return false;

            else return null;
        }
        /// <summary>
        /// Returns null rather than 0 when parsing fails, so ToList&lt;T&gt; can drop a bad entry
        /// instead of reading it as zero.
        /// </summary>
        internal static int? ToNullableInt(this string s)
        {
            int n;
            if (int.TryParse(s, out n))
                return n;

            else return null;
        }
        internal static double? ToNullableDouble(this string s)
        {
            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;

            else return null;
        }
        /// <summary>
        /// Inverse of ConvertTo for writing. Null and DBNull become "", a Color becomes "r,g,b" so
        /// ToColor can read it back, and everything else uses its own ToString.
        /// </summary>
        internal static string ConvertToString(this object value)
        {
            if (value == DBNull.Value || value == null)
                return string.Empty;

            if (value.GetType() == typeof(Color))
            {
                return ((Color)value).ToRGBString();
            }

            return value.ToString();
        }
        /// <summary>
        /// Formats a value for a string cell of a DataTable, and a null stays DBNull. A generic
        /// collection such as List&lt;int&gt; is joined with ';' so ToList&lt;T&gt; can split it
        /// again. A string is not generic and is kept whole.
        /// </summary>
        internal static object ConvertToDataTableString(this object value)
        {
            if (value == DBNull.Value || value == null)
                return DBNull.Value;

            System.Collections.IEnumerable enumerable;
            if (value.GetType().IsGenericType && (enumerable = value as System.Collections.IEnumerable) != null)
            {
                return ConcatToString(enumerable);
            }

            // A boxed double also matches double?, so every double is written with a '.' decimal
            // point whatever the machine culture, e.g. 2.5 becomes "2.5".
            if (value is double?)
            {
                double num = ((double?)value).GetValueOrDefault();
                return num.ToString(new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "." });
            }

            if (value is bool)
            {
                return (bool)value ? "True" : "False";
            }

            return value.ToString();
        }
        /// <summary>
        /// Alpha is dropped, so a transparent color comes back opaque from ToColor. For example,
        /// Color.Orange gives "255,165,0".
        /// </summary>
        internal static string ToRGBString(this Color c)
        {
            return c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString();
        }
        #endregion

        #region Helper for String lists
        /// <summary>
        /// Appends with the separator, or starts the list when it is blank, e.g. "a;b" plus "c"
        /// gives "a;b;c". Duplicates are not checked.
        /// </summary>
        private static void AddToStringList(ref string strings, string newString, char seperator)
        {
            strings = string.IsNullOrWhiteSpace(strings) ? newString : strings + seperator + newString;
        }
        internal static void AddToStringList(ref string strings, string newString)
        {
            AddToStringList(ref strings, newString, ListSeparator);
        }
        /// <summary>
        /// Removes every equal entry, and a blank list is left as it is. Rejoining drops blank
        /// entries, so "a;;b;a" without "a" becomes "b".
        /// </summary>
        internal static void RemoveFromStringList(ref string strings, string oldString)
        {
            List<string> list = strings.ToList<string>();
            if (list == null || list.Count == 0)
                return;

            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i] == oldString)
                    list.RemoveAt(i);

            strings = list.ConcatToString();
        }
        /// <summary>
        /// Replaces every equal entry. A blank newString makes the entry vanish when the list is
        /// rejoined, since ConcatToString skips blanks.
        /// </summary>
        internal static void ReplaceFromStringList(ref string strings, string oldString, string newString)
        {
            List<string> list = strings.ToList<string>();
            if (list == null || list.Count == 0)
                return;

            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i] == oldString)
                    list[i] = newString;
            }
            strings = list.ConcatToString();
        }
        /// <summary>
        /// Each item is written with invariant culture, so a double 1.5 gives "1.5". Null and
        /// whitespace items are skipped, and an empty collection gives "".
        /// </summary>
        internal static string ConcatToString(this System.Collections.IEnumerable objectList, char seperator)
        {
            string result = "";

            foreach (var obj in objectList)
            {
                string text = Convert.ToString(obj, CultureInfo.InvariantCulture);
                if (!string.IsNullOrWhiteSpace(text))
                    AddToStringList(ref result, text, seperator);
            }

            return result;
        }
        internal static string ConcatToString(this System.Collections.IEnumerable objectList)
        {
            return ConcatToString(objectList, ListSeparator);
        }
        /// <summary>
        /// Blank input gives null, not an empty list, so callers must handle null, as
        /// GetTransformedRowValues does with ??. Each part goes through ConvertTo, so for int
        /// "1;x;3" gives 1, 0, 3. Parts that convert to null, such as blank parts for int?, are
        /// left out.
        /// </summary>
        internal static List<T> ToList<T>(this string str, char splitChar)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;

            var list = new List<T>();
            // list contains at least one element
            if (str.Contains(splitChar))
            {
                string[] strings = str.Split(splitChar);
                if (strings != null)
                {
                    foreach (string s in strings)
                    {
                        T item = (T)s.ConvertTo(typeof(T));
                        if (item != null)
                            list.Add(item);
                    }
                }
            }
            // when not, try to parse the string into T directly
            else
            {
                T item = (T)str.ConvertTo(typeof(T));
                if (item != null)
                    list.Add(item);
            }

            return list;
        }
        internal static List<T> ToList<T>(this string str)
        {
            return ToList<T>(str, ListSeparator);
        }
        /// <summary>
        /// A one-entry list has no separator and reads as false here.
        /// </summary>
        internal static bool IsStringList(this string str)
        {
            return !string.IsNullOrWhiteSpace(str) && str.Contains(ListSeparator);
        }
        /// <summary>
        /// Color gets its own case because Type.GetType with a name that is not assembly-qualified
        /// searches only the calling assembly and the core library, and Color lives outside them.
        /// </summary>
        internal static Type GetType(string typeString)
        {
            if (typeString == "System.Drawing.Color")
                return typeof(Color);

            return Type.GetType(typeString);
        }
        #endregion

        /// <summary>
        /// Returns true when name is already in existingNames (null entries are ignored) and sets
        /// newName to the first free name made by appending 1, 2 and so on. Without a clash,
        /// newName is name itself. For example, with "Road" and "Road1" taken, "Road1" is tried and
        /// rejected, then "Road2" is free and returned. A recursive call only reports whether a
        /// candidate is taken; its newName is kept once a candidate is free.
        /// </summary>
        internal static bool CheckSingleNaming(this string name, List<string> existingNames, out string newName)
        {
            newName = name;

            bool namingConflict = false;
            foreach (string s in existingNames)
                if (s != null && s == name)
                {
                    namingConflict = true;
                    break;
                }

            // layeralias with samename already exists
            if (namingConflict)
            {
                int i = 0;
                bool candidateTaken;
                do
                {
                    i++;
                    string candidateName = name + i.ToString();
                    candidateTaken = CheckSingleNaming(candidateName, existingNames, out newName);
                }
                while (candidateTaken);
            }
            return namingConflict;
        }
        /// <summary>
        /// newIndex counts positions in the list after removal. For example, [a,b,c] moved from 0
        /// to 2 gives [b,c,a], and from 2 to 0 gives [c,a,b].
        /// </summary>
        internal static void Move<T>(this IList<T> objects, int oldIndex, int newIndex)
        {
            var item = objects[oldIndex];
            objects.RemoveAt(oldIndex);
            objects.Insert(newIndex, item);
        }
        /// <summary>
        /// Turns each cell of the row into output text, and cells of columns that are not
        /// LamaColumn keep their ToString text (DBNull gives ""). Double values are rounded to
        /// decimalPlaces and written with decimalSeperator. Multiple extension columns are
        /// re-joined with multipleSeperator, e.g. "1.234;5.6" with 1 place, ',' and '|' gives
        /// "1,2|5,6".
        /// </summary>
        internal static List<string> GetTransformedRowValues(this DataRow row, int decimalPlaces, char decimalSeperator, char multipleSeperator)
        {
            List<string> fields = row.ItemArray.Select(field => field.ToString()).ToList();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                LamaColumn column = row.Table.Columns[i] as LamaColumn;
                if (column != null)
                {
                    ExtensionColumn extColumn = column as ExtensionColumn;
                    if (extColumn != null && extColumn.IsMultiple)
                    {
                        // The cell holds a ';' list, as ConvertToDataTableString writes it. Blank
                        // entries are lost on re-joining.
                        List<string> items = fields[i].ToList<string>() ?? new List<string>();
                        if (column.LamaDataType == typeof(double))
                        {
                            for (int j = 0; j < items.Count; j++)
                            {
                                // Items are parsed and written back with invariant culture, so
                                // the '.' is replaced by the chosen separator on any machine.
                                // Items that are no number, such as "multiple", stay as they are.
                                if (!items[j].IsDoubleNumber()) continue;
                                double val = (double)items[j].ConvertTo(typeof(double));
                                // Math.Round without a mode rounds halves to even, so 2.5 at zero
                                // places gives 2.
                                string roundedString = Math.Round(val, decimalPlaces).ToString(CultureInfo.InvariantCulture);
                                items[j] = roundedString.Replace('.', decimalSeperator);
                            }
                        }
                        fields[i] = items.ConcatToString(multipleSeperator);
                    }
                    else
                    {
                        if (column.LamaDataType == typeof(double) && fields[i].IsDoubleNumber())
                        {
                            // A blank cell or text such as "varies" is written as it is, not as 0.
                            double val = (double)fields[i].ConvertTo(typeof(double));
                            string roundedString = Math.Round(val, decimalPlaces).ToString(CultureInfo.InvariantCulture);
                            fields[i] = roundedString.Replace('.', decimalSeperator);
                        }
                    }
                }
            }
            return fields;
        }
    }
}
