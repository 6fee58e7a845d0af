/*
 * Wraps a StringBuilder and builds text through the Append and AppendLine overloads; each
 * non-default constructor passes its argument to the matching Append. Line variants add
 * Environment.NewLine after their text, and Trim cuts characters off the end.
 */
namespace EVTARIX.Misc
{
    using System;
    using System.Text;

    public class TIStringBuilder
    {
        public int Length
        {
            get
            {
                return this.SB.Length;
            }
        }
        /// <summary>
        /// Public, so callers may write to it directly; Length and ToString read this same buffer.
        /// </summary>
        public StringBuilder SB = new StringBuilder();

        public TIStringBuilder()
        {
        }

        public TIStringBuilder(string str)
        {
            Append(str);
        }

        public TIStringBuilder(object obj)
        {
            Append(obj);
        }

        public TIStringBuilder(string format, params object[] args)
        {
            Append(format, args);
        }

        public void Append(string str)
        {
            SB.Append(str);
        }

        public void Append(object obj)
        {
            // A null object adds nothing; AppendLine(object) still adds its newline.
            if(obj != null)
                SB.Append(obj.ToString());
        }

        public void Append(string format, params object[] args)
        {
            // The text comes from StringUtils.Format, not string.Format.
            SB.Append(StringUtils.Format(format, args));
        }

        public void AppendLine(string str)
        {
            SB.AppendLine(str);
        }

        public void AppendLine(object obj)
        {
            Append(obj);
            Append(Environment.NewLine);
        }

        public void AppendLine(string format, params object[] args)
        {
            Append(format, args);
            Append(Environment.NewLine);
        }

        public void AppendLine()
        {
            SB.Append(Environment.NewLine);
        }

        public override string ToString()
        {
            return SB.ToString();
        }

        /// <summary>
        /// Removes the last num_characters, e.g. Length 10 with Trim(3) removes indices 7 to 9; a
        /// count above Length makes the start negative, and StringBuilder.Remove throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Trim(int num_characters)
        {
            SB.Remove(SB.Length - num_characters, num_characters);
        }
    }
}
