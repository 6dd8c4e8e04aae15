using System.Linq;
using System.Reflection;

namespace TellaZo.DataLayer.Helpers
{
    /// <summary>
    /// Property copies for the model's Clone and Assign methods.
    /// </summary>
    public static class CloneAssignHelper<T>
    {
        private static readonly PropertyInfo[] Properties = typeof(T)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null)
            .ToArray();

        /// <summary>
        /// Gives the clone its own copy of each property value that can clone itself (a public
        /// parameterless Clone method, as the model classes and EnumNameValuePair have). Other values,
        /// lists included, stay as they are on the clone.
        /// </summary>
        public static void CloneObjectProperties(T source, T clone)
        {
            foreach (var property in Properties)
            {
                if (property.PropertyType.IsValueType || property.PropertyType == typeof(string))
                {
                    continue;
                }

                var value = property.GetValue(source);
                var cloneMethod = value?.GetType().GetMethod("Clone", BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
                if (cloneMethod != null && property.PropertyType.IsAssignableFrom(cloneMethod.ReturnType))
                {
                    property.SetValue(clone, cloneMethod.Invoke(value, null));
                }
            }
        }

        /// <summary>
        /// Copies every public read-write property of source onto target.
        /// </summary>
        public static void Assign(T source, T target)
        {
            foreach (var property in Properties)
            {
                property.SetValue(target, property.GetValue(source));
            }
        }
    }
}
