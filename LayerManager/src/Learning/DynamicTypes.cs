/*
 * Builds a List<T> for a type known only at run time, plus an action that fills it from arrays of
 * values. CreateDynamicList makes the list. GetAddAction takes that list and returns a delegate
 * that, on each call, creates one item and assigns the values to its properties by position.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LayerManager.Learning
{
    internal class DynamicTypeProperty
    {
        internal DynamicTypeProperty(string name, Type type)
        {
            Name = name;
            Type = type;
        }
        internal string Name { get; set; }
        internal Type Type { get; set; }
    }
    internal static class DynamicType
    {
        internal static IEnumerable<object> CreateDynamicList(Type type)
        {
            // Create list dynamically
            var openListType = typeof(List<>);
            var constructedType = openListType.MakeGenericType(type);
            // The cast relies on covariance, so it works only for reference item types; a value
            // type such as int throws InvalidCastException.
            return (IEnumerable<object>)Activator.CreateInstance(constructedType);
        }
        /// <summary>
        /// values[k] goes to the k-th property in the order reflection returns them. The item type
        /// needs a public parameterless constructor, and passing more values than there are
        /// properties throws.
        /// </summary>
        internal static Action<object[]> GetAddAction(IEnumerable<object> list)
       {
            // Locate necessary methods
            var listType = list.GetType();
            var addMethod = listType.GetMethod("Add");
            var itemType = listType.GenericTypeArguments[0];
            var itemProperties = itemType.GetProperties();

            Action<object[]> addAction = (values) =>
            {
                var item = Activator.CreateInstance(itemType);
                for (int k = 0; k < values.Length; k++)
                {
                    itemProperties[k].SetValue(item, values[k]);
                }
                addMethod.Invoke(list, new[] { item });
            };

            return addAction;
        }
        internal static Type CreateDynamicType(IEnumerable<DynamicTypeProperty> properties)
        {
            return null;
        }
    }

}
