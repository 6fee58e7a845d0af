using System;
using System.Collections.Generic;
using System.Reflection;

namespace EVTARIX.Misc
{
    /// <summary>
    /// Orders objects by the public property named in SortString, e.g. "SerialNumber ASC" or
    /// "SerialNumber DESC"; the property's type must be IComparable.
    /// </summary>
    public class Sorter<T> : IComparer<T>
    {
        public string SortString = "";

        public int Compare(T x, T y)
        {
            string[] parts = SortString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            PropertyInfo property = typeof(T).GetProperty(parts[0]);
            int result = Comparer<object>.Default.Compare(property.GetValue(x, null), property.GetValue(y, null));
            // ASC is the default when no direction is given.
            if (parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)) result = -result;
            return result;
        }
    }
}
