using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Deep copies of object graphs made field by field, private fields included. Each object of
    /// the source graph is copied once, so shared references and cycles are kept.
    /// </summary>
    public static class ExpressionTreeCloner
    {
        /// <summary>
        /// Copies the object and everything it references through its fields. Strings, primitives,
        /// enums and delegates are kept as they are. Constructors are not run for the copies.
        /// </summary>
        public static TCloned DeepFieldClone<TCloned>(TCloned objectToClone)
        {
            return (TCloned)CloneValue(objectToClone, new Dictionary<object, object>(new ReferenceComparer()));
        }

        private static object CloneValue(object source, Dictionary<object, object> copies)
        {
            if (source == null)
            {
                return null;
            }
            Type type = source.GetType();
            if (type.IsPrimitive || type.IsEnum || source is string || source is decimal || source is Delegate || type.IsPointer)
            {
                return source;
            }
            if (!type.IsValueType && copies.TryGetValue(source, out object existing))
            {
                return existing;
            }
            if (type.IsArray)
            {
                Array sourceArray = (Array)source;
                Array copyArray = (Array)sourceArray.Clone();
                copies[source] = copyArray;
                int[] index = new int[sourceArray.Rank];
                for (int i = 0; i < sourceArray.Length; i++)
                {
                    int rest = i;
                    for (int dim = sourceArray.Rank - 1; dim >= 0; dim--)
                    {
                        int length = sourceArray.GetLength(dim);
                        index[dim] = sourceArray.GetLowerBound(dim) + rest % length;
                        rest /= length;
                    }
                    copyArray.SetValue(CloneValue(sourceArray.GetValue(index), copies), index);
                }
                return copyArray;
            }
            // A boxed value type is copied into a new box, so its fields can be set on the copy.
            object copy = type.IsValueType ? RuntimeHelpers.GetObjectValue(source) : FormatterServices.GetUninitializedObject(type);
            if (!type.IsValueType)
            {
                copies[source] = copy;
            }
            for (Type current = type; current != null; current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(copy, CloneValue(field.GetValue(source), copies));
                }
            }
            return copy;
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
