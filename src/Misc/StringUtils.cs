/*
 * Gathers static string helpers: placeholder formatting, random text, repetition, indenting,
 * pluralizing, regex replacement, hex and ASCII conversion, MD5 hex digests, whitespace tests and
 * joining. Every Format overload and Append goes through Gen_Format, which rewrites escapes and
 * numbers bare braces before String.Format runs. That numbering depends on a thread-static counter
 * that Gen_Format resets and Add_Format_Index advances. The Join and Join_Non_Empty overloads all
 * funnel into Join_List and differ only in whether empty items are dropped.
 */
using System;
using System.Collections;
using System.Text;                       // for StringBuilder
using System.Text.RegularExpressions;    // for Regex
using System.Security.Cryptography;      // for MD5

namespace EVTARIX.Misc {
  public class StringUtils {
    /// <summary>
    /// One generator shared by every Gen_Random call and created once with the class.
    /// </summary>
    private static AutoSeedRandom Gen_Random_random = new AutoSeedRandom();
    public static    string Format         (string format_string, params object[] args) {
      // With no arguments the text comes back untouched, so escapes stay literal and braces are
      // not numbered, unlike a call that passes arguments.
      if (args.Length == 0) return format_string;

      // Gen_Format turns "a={} b={:X2}" into "a={0} b={1:X2}", so the arguments fill the
      // placeholders in order.
      return String.Format(Gen_Format(format_string), args);
    }
    public static    string Format         (string format_string, System.Collections.ArrayList args) {
      return Format(format_string, args.ToArray());
    }
    public static    string Format         (System.IFormatProvider Provider, string format_string, params object[] Args) {
      if (Args.Length == 0) return format_string;

      return String.Format(Provider, Gen_Format(format_string), Args);
    }
    public static    void   Append         (System.Text.StringBuilder sb, string format_string, params object[] Args) {
      sb.Append(Format(format_string, Args));
    }
    public static    string Gen_Random     (int num_chars) {
      return Gen_Random(num_chars, 0);
    }
    /// <summary>
    /// The length counts the inserted spaces. With num_chars 7 and word_size 3 the result is three
    /// characters, a space, then three more, such as "aB3 x9Q". With num_chars 4 it ends in a
    /// space, as in "aB3 ". A word_size of 0 or less gives no spaces.
    /// </summary>
    public static    string Gen_Random     (int num_chars, int word_size) {
      StringBuilder o = new StringBuilder(num_chars);
      int ascii_code = 0;
      int word_count = 0;

      // Keep adding chars until we reach the number of desired characters
      while (o.Length < num_chars) {
        // If we need to add a space, reset our word counter.
        if (word_size > 0 && word_count >= word_size) {
          o.Append(" ");
          word_count = 0;
        } else {

          // Get a random ascii character
          ascii_code = Gen_Random_random.Next(48, 123);

          // Add the character if it's any letter or number; only characters added count
          // toward the word.
          if ((ascii_code >= 48 && ascii_code <= 57) || (ascii_code >= 65 && ascii_code <= 90) || (ascii_code >= 97 && ascii_code <= 122)) {
            o.Append((char)ascii_code);
            word_count++;
          }
        }
      }
      return o.ToString();
    }
    public static    string Multiply       (string base_string, int num_times) {
      StringBuilder sb = new StringBuilder();
      int idx = 0;

      // Runs num_times times, so 0 or a negative count gives an empty string.
      for (idx = 1; idx <= num_times; ++idx) {
        sb.Append(base_string);
      }

      return sb.ToString();
    }
    public static    string Indent         (System.Object orig_text, string indent_text) {
      // In Multiline mode ^ matches at the start of every line, so indent_text goes before each
      // line: "a\nb" with "  " gives "  a\n  b".
      return Regex.Replace(orig_text.ToString(), "^", indent_text, RegexOptions.Multiline);
    }
    public static    string Pluralize      (double Count, string What) {
      return Pluralize(Count, What, false);
    }
    public static    string Pluralize      (double count, string what, bool prepend_count) {
      string result = null;
      if (prepend_count) {
        result = count.ToString() + " " + what;
      }
      else {
        result = what;
      }
      // 0 and counts above 1 take the "s": Pluralize(2, "file", true) gives "2 files" and
      // Pluralize(0, "file") gives "files". A count of 1, a fraction between 0 and 1, or a
      // negative count keeps the bare word.
      if (count == 0 | count > 1) result += "s";
      return result;
    }
    public static    string Pluralize      (int count, string word_without_s, string word_with_s) {
      // Only exactly 1 picks the singular; 0 and negative counts get the plural.
      if (count == 1) return word_without_s;
      else            return word_with_s;
    }
    public static    void   Replace        (ref string str, string pattern, string replacement) {
      Replace(ref str, pattern, replacement, RegexOptions.None);
    }
    public static    void   Replace        (ref string str, string pattern, string replacement, RegexOptions options) {
      // The result overwrites the caller's variable through ref. Because pattern is a regular
      // expression, characters such as . or ( must be escaped to match literally.
      str = Regex.Replace(str, pattern, replacement, options);
    }
    public static    char   Hex_Ascii_To_Char(string hex_string) {
      // Parses the text as hexadecimal and casts the number to a char, so "41" gives 'A'; text
      // that isn't hex throws from int.Parse.
      return (char)int.Parse(hex_string, System.Globalization.NumberStyles.HexNumber);
    }
    public static    byte[] To_Byte_Array   (ref string Input_String) {
      // ASCIIEncoding writes a '?' byte for each character outside ASCII.
      return (new ASCIIEncoding()).GetBytes(Input_String);
    }
    public static    string MD5Sum          (string input_string) {
      using MD5CryptoServiceProvider   x = new MD5CryptoServiceProvider();
      byte[]       bs = To_Byte_Array(ref input_string);

      // The digest bytes go to BitUtils.Format_Hex for their text form, and the using declaration
      // disposes the provider when the method returns.
      bs = x.ComputeHash(bs);

      return BitUtils.Format_Hex(bs);

    }
    public static    string MD5Sum          (System.Text.StringBuilder sb) {
      return MD5Sum(sb.ToString());
    }
    public static    string Trim_Extra_Whitespace(string str) {
      string tmp = null;
      // Removes leading whitespace, then trailing whitespace, and keeps inner runs, so "  a  b "
      // becomes "a  b".
      tmp = (Regex.Replace(str, @"^\s+", ""));
      return (Regex.Replace(tmp, @"\s+$", ""));
    }
    public static    bool   Is_Empty_Or_Whitespace(string Text) {
      if (Text == null) return true;

      // Null, "" and text made only of whitespace all count as empty.
      return (Regex.IsMatch(Text, @"^\s*$"));
    }
    public static    string Join           (string sep, params object[] list) {
      return Join_List(sep, list, false);
    }
    public static    string Join           (string sep, System.Collections.IEnumerable list) {
      return Join_List(sep, list, false);
    }
    public static    string Join_Non_Empty (string sep, params object[] list) {
      return Join_List(sep, list, true);
    }
    public static    string Join_Non_Empty (string sep, System.Collections.IEnumerable list) {
      return Join_List(sep, list, true);
    }
    ////////////////////////////////////////
    ////       PRIVATE SUBROUTINES      ////
    ////////////////////////////////////////

    [ThreadStatic]
    private static int Next_Format_Index = 0;

    /// <summary>
    /// Relies on Next_Format_Index being reset in Gen_Format. Each thread has its own counter.
    /// </summary>
    private static string Add_Format_Index(Match m) {
      // Group 1 holds the optional alignment and format parts, so "{,5}" with the counter at 2
      // becomes "{2,5}" and the counter moves to 3.
      string result = null;
      result = "{" + Next_Format_Index + m.Groups[1] + "}";
      Next_Format_Index++;
      return result;
    }

    private static string Join_List(string sep, System.Collections.IEnumerable list, bool skip_empty) {
      StringBuilder sb = new StringBuilder();
      bool obj_is_empty = false;
      foreach (object obj in list) {
        // A null item and an item whose ToString gives "" are both treated as empty.
        obj_is_empty = (obj == null || obj.ToString() == "");
        if (obj_is_empty && skip_empty) continue;
        // The separator is added only once the builder holds text, so empty items before the first
        // filled one leave no trace. Join(",", null, "a") gives "a", Join(",", "a", null, "b")
        // gives "a,,b", and Join_Non_Empty on the same items gives "a,b".
        if (sb.Length != 0) sb.Append(sep);
        if (obj_is_empty) {
          sb.Append(System.String.Empty);
        }
        else
          sb.Append(obj.ToString());
      }

      return sb.ToString();
    }
    private static string Gen_Format(string format_string) {

      // Handle \n for newlines.. if it was preceded
      // with a \, leave it.
      format_string = Regex.Replace(format_string, @"(?<!\\)\\n", System.Environment.NewLine);

      // Handle \t for tabs
      format_string = Regex.Replace(format_string, @"(?<!\\)\\t", "\t");

      // For each {} add the next sequential number for the
      // placeholder in # format_string { such as {0}, {1}.
      Next_Format_Index = 0;
      // Only braces that are empty or start with a comma or colon match. Numbered ones pass
      // through uncounted, so "{} {0}" becomes "{0} {0}".
      format_string = Regex.Replace(format_string, @"\{((,-?\d+)?(:[^\}]+)?)\}", new MatchEvaluator(Add_Format_Index));

      return format_string;
    }
  }
}
