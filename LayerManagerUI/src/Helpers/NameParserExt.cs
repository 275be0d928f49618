/*
 * Extends the name_index scheme with a type and an optional second index, name_index_Type_index2,
 * and reads each part back by its position after splitting on underscores. For example,
 * WriteName("Wall", 2, 5, TypeEnum.Table) gives "Wall_2_Table_5", read back as name Wall, index 2,
 * type Table and index2 5. An underscore inside the name shifts every position: "My_Wall_2_Table"
 * gives name My, index 0 and type Null.
 */
using System;

namespace LayerManagerUI.Helpers
{
    internal static  class NameParserExt
    {
        /// <summary>
        /// Null is what GetType returns when the type part is missing or not recognised.
        /// </summary>
        public enum TypeEnum
        {
            Element,
            Category,
            Table,
            Attribute,
            Project,
            Model,
            Base,
            Null
        }
        public static string WriteName(string name, int index, TypeEnum typeEnum)
        {
            return name + "_" + index.ToString() + "_" + typeEnum.ToString();
        }

        public static string WriteName(string name, int index, int index2, TypeEnum typeEnum)
        {
            return name + "_" + index.ToString() + "_" + typeEnum.ToString() + "_" + index2.ToString();
        }

        public static string GetName(string name)
        {
            var parts = name.Split('_');
            if (parts != null && parts.Length > 0)
                return name.Split('_')[0];
            else
                return null;
        }

        /// <summary>
        /// -1 when there is no second part; 0 when it is present but not an integer, since TryParse
        /// leaves 0.
        /// </summary>
        public static int GetIndex(string  name)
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

        /// <summary>
        /// Exact, case-sensitive comparison of the third part against the type names.
        /// </summary>
        public static TypeEnum GetType(string name)
        {
            var parts = name.Split('_');
            if (parts != null && parts.Length > 2)
            {
                string typeStr = parts[2];
                if (typeStr == "Element")
                    return TypeEnum.Element;
                else if (typeStr == "Category")
                    return TypeEnum.Category;
                else if (typeStr == "Table")
                    return TypeEnum.Table;
                else if (typeStr == "Project")
                    return TypeEnum.Project;
                else if (typeStr == "Model")
                    return TypeEnum.Model;
                else if (typeStr == "Base")
                    return TypeEnum.Base;

            }
            
            return TypeEnum.Null;
            
        }

        /// <summary>
        /// Reads the fourth part, which only the two-index WriteName overload writes; -1 when
        /// absent.
        /// </summary>
        public static int GetIndex2(string  name)
        {
            var parts = name.Split('_');
            if (parts != null && parts.Length > 3)
            {
                int.TryParse(parts[3], out var index);
                return index;
            }
            else
                return -1;
        }
    }
}
