using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Xunit;

namespace LayerManager.Tests
{
    [Collection("Lama")]
    public class DataHelpersTests
    {
        /// <summary>
        /// Blank or unreadable text gives the type's default: 0.0 for double, "" for string, 0 for
        /// int, and null for a nullable type. "Ja" and "nein" are read as booleans.
        /// </summary>
        [Theory]
        [InlineData(" ", typeof(double), 0.0)]
        [InlineData(" ", typeof(string), "")]
        [InlineData("1.5", typeof(double), 1.5)]
        [InlineData("Ja", typeof(bool), true)]
        [InlineData("nein", typeof(bool?), false)]
        [InlineData("x", typeof(int), 0)]
        [InlineData("x", typeof(int?), null)]
        public void ConvertTo(string text, Type type, object expected) => Assert.Equal(expected, text.ConvertTo(type));

        [Fact]
        public void ColoursRoundTripAsRgbText()
        {
            string text = Color.FromArgb(10, 20, 30).ConvertToString();
            Assert.Equal("10,20,30", text);
            Assert.Equal(Color.FromArgb(10, 20, 30), text.ConvertTo(typeof(Color)));
            // The colour converts from a Color object as well as from its "r,g,b" text.
            Assert.Equal(Color.FromArgb(10, 20, 30), ((object)Color.FromArgb(10, 20, 30)).ConvertTo(typeof(Color)));
        }

        [Fact]
        public void CellTextOfListsNumbersAndNothing()
        {
            Assert.Equal("1;2", new List<int> { 1, 2 }.ConvertToDataTableString());
            Assert.Equal("1.5", 1.5.ConvertToDataTableString());
            // A null cell becomes DBNull.Value, the value a DataTable cell uses for nothing.
            Assert.Equal(DBNull.Value, ((object)null).ConvertToDataTableString());
        }

        [Fact]
        public void RemovingTakesEveryMatchAndReplacingChangesEveryMatch()
        {
            string list = "a;b;a";
            // Every "a" goes, not only the first, so "a;b;a" leaves "b".
            DataHelpers.RemoveFromStringList(ref list, "a");
            Assert.Equal("b", list);
            list = "a;b;a";
            DataHelpers.ReplaceFromStringList(ref list, "a", "c");
            Assert.Equal("c;b;c", list);
        }

        [Fact]
        public void ConcatSkipsBlankItems() => Assert.Equal("a;b", new[] { "a", " ", null, "b" }.ConcatToString());

        [Fact]
        public void ConcatWritesNumbersAsTheyAreReadOnAnyMachine()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE would write 1.5 as "1,5". The finally block restores the culture so later
            // tests are not run under de-DE.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal("1.5;2", new List<double> { 1.5, 2 }.ConcatToString()); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ToListSplitsAndConvertsAndGivesNullForBlankText()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            Assert.Equal(new List<Guid> { a, b }, (a + ";" + b).ToList<Guid>());
            // Blank text gives null, not an empty list.
            Assert.Null(" ".ToList<string>());
        }
    }
}
