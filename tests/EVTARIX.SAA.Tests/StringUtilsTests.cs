/*
 * Exercises the StringUtils formatting and string helpers, TIStringBuilder, the formatted
 * exception types and AutoSeedRandom by comparing their results with expected values. Format and
 * Append fill "{}" placeholders from their arguments in order, and the first test also runs Format
 * from two threads at once to check it stays correct under overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EVTARIX.Misc;
using Xunit;

namespace EVTARIX.SAA.Tests
{
    public class StringUtilsTests
    {
        [Fact]
        public async Task Format_numbers_bare_placeholders()
        {
            StringBuilder sb = new StringBuilder();
            // Append writes into the given builder; its text is only checked further down, after
            // the Format cases.
            StringUtils.Append(sb, "{}+{}", 1, 2);

            // "{,5:X}" right-aligns 255 as hex in five columns, so the text after "b " is three
            // spaces and "FF".
            Assert.Equal("a 1 b    FF", StringUtils.Format("a {} b {,5:X}", 1, 255));
            // With no arguments, both the numbered and the bare placeholder are expected to come
            // back untouched.
            Assert.Equal("{0} {}", StringUtils.Format("{0} {}"));
            // A single ArrayList is expected to be spread over the placeholders, giving "1" and
            // "2" rather than one value for the list.
            Assert.Equal("1-2", StringUtils.Format("{}-{}", new ArrayList { 1, 2 }));
            // The escapes here are a literal backslash followed by n or t, which Format is
            // expected to turn into Environment.NewLine and a tab.
            Assert.Equal("a" + Environment.NewLine + "b\t1", StringUtils.Format("a\\nb\\t{}", 1));
            Assert.Equal("1+2", sb.ToString());

            // Each run on a thread of its own, so the two overlap.
            Func<Task<int>> wrong_results = () => Task.Factory.StartNew(() => Enumerable.Range(0, 20000).Count(i =>
            {
                // A FormatException thrown under overlap counts as a wrong result rather than
                // failing the task.
                try { return StringUtils.Format("{} {} {} {}", 1, 2, 3, 4) != "1 2 3 4"; }
                catch (FormatException) { return true; }
            }), TaskCreationOptions.LongRunning);
            // Each task returns its count of wrong results, so both must be zero.
            Assert.Equal(new[] { 0, 0 }, await Task.WhenAll(wrong_results(), wrong_results()));
        }

        [Fact]
        public void Strings_join_indent_pluralize_and_repeat()
        {
            string replaced = "a1b2";
            StringUtils.Replace(ref replaced, "\\d", "#");

            // Join keeps the null as an empty slot between the commas, while Join_Non_Empty drops
            // both the null and the "".
            Assert.Equal("a,,b", StringUtils.Join(",", "a", null, "b"));
            Assert.Equal("a,b", StringUtils.Join_Non_Empty(",", "a", null, "", "b"));
            Assert.Equal("1,2", StringUtils.Join(",", new List<int> { 1, 2 }));
            Assert.Equal("> a\n> b", StringUtils.Indent("a\nb", "> "));
            Assert.Equal("cat", StringUtils.Pluralize(1, "cat"));
            Assert.Equal("2 cats", StringUtils.Pluralize(2, "cat", true));
            // Zero takes the plural form, and only a count of exactly 1 takes the singular.
            Assert.Equal("cats", StringUtils.Pluralize(0, "cat"));
            Assert.Equal("mice", StringUtils.Pluralize(2, "mouse", "mice"));
            Assert.Equal("ababab", StringUtils.Multiply("ab", 3));
            Assert.Equal("", StringUtils.Multiply("ab", 0));
            Assert.Equal("a#b#", replaced);
            // Only the ends are trimmed; the double space inside is kept.
            Assert.Equal("a  b", StringUtils.Trim_Extra_Whitespace("  a  b \t"));
            Assert.True(StringUtils.Is_Empty_Or_Whitespace(null));
            Assert.True(StringUtils.Is_Empty_Or_Whitespace(" \t"));
            Assert.False(StringUtils.Is_Empty_Or_Whitespace(" a "));
            Assert.Equal('A', StringUtils.Hex_Ascii_To_Char("41"));
            // Expects the MD5 digest of "abc" written as uppercase hex with a "0x" prefix.
            Assert.Equal("0x900150983CD24FB0D6963F7D28E17F72", StringUtils.MD5Sum(new StringBuilder("abc")));
        }

        [Fact]
        public void Gen_Random_makes_words_of_word_size()
        {
            for (int i = 0; i < 20; i++)
                Assert.Matches(new Regex("^[A-Za-z0-9]{4} [A-Za-z0-9]{4} $"), StringUtils.Gen_Random(10, 4));
            Assert.Matches(new Regex("^[A-Za-z0-9]{8}$"), StringUtils.Gen_Random(8));
        }

        [Fact]
        public void TIStringBuilder_formats_appends_and_trims()
        {
            TIStringBuilder sb = new TIStringBuilder("x={}", 5);
            sb.Append((object)null);
            sb.AppendLine(" y={}", 6);
            sb.Append("abc");
            // Trim(2) cuts the last two characters of "abc", leaving "a".
            sb.Trim(2);

            Assert.Equal("x=5 y=6" + Environment.NewLine + "a", sb.ToString());
            // "x=5 y=6" is 7 characters and "a" is 1, plus the line break from AppendLine.
            Assert.Equal(8 + Environment.NewLine.Length, sb.Length);
        }

        [Fact]
        public void Exceptions_format_their_messages_and_random_stays_in_range()
        {
            Exception inner = new Exception("inner");
            // The inner exception comes first, and the rest is formatted like Format.
            TIArgumentException argument = new TIArgumentException(inner, "bad {}", "value");
            AutoSeedRandom random = new AutoSeedRandom();
            HashSet<bool> booleans = new HashSet<bool>();

            Assert.Equal("adapter #3 of 2", new TIException("adapter #{} of {}", 3, 2).Message);
            Assert.Equal("bad value", argument.Message);
            Assert.Same(inner, argument.InnerException);
            for (int i = 0; i < 200; i++)
            {
                double value = random.NextDouble(2, 5);
                Assert.True(value >= 2 && value < 5);
                booleans.Add(random.NextBoolean());
            }
            // Across 200 draws, NextBoolean must have produced both true and false.
            Assert.Equal(2, booleans.Count);
        }
    }
}
