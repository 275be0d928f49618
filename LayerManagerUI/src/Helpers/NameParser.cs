/*
 * Builds and splits names of the form name_index: WriteName("Wall", 3) gives "Wall_3", from which
 * GetName returns "Wall" and GetIndex returns 3. GetIndex gives -1 with no underscore and 0 when
 * the second part is not an integer.
 */
using System;

namespace LayerManagerUI.Helpers
{
    internal static  class NameParser
    {
        public static string WriteName(string name, int index)
        {
            return name + "_" + index.ToString();
        }

        public static string GetName(string name)
        {
            var parts = name.Split('_');
            if (parts != null && parts.Length > 0)
                return name.Split('_')[0];
            else
                return null;
        }

        public static int GetIndex(this string name)
        {
            var parts = name.Split('_');
            if (parts != null && parts.Length > 1)
            {
                int.TryParse(parts[1], out var index);
                return index;
            }
            else
                return -1;
        }
    }
}
