/*
 * Copies public field and property values from one object to another, matching members by name and
 * exact type through reflection. Reference-type values are assigned as they are, so both objects
 * then point at the same instances.
 */
using System;
using System.Reflection;

namespace Hymn.Utils
{
    internal class ObjectCopier
    {
        public static Boolean CopyValues(object target, object source)
        {
            if (target == null || source == null)
                return false;
            return  CopyValues(target, source, source.GetType());
        }

        /// <summary>
        /// Returns false only for a null target or source. It returns true even when no member
        /// matched. Reading members from sourceType lets a caller limit the copy to the members of
        /// a base type.
        /// </summary>
        public static Boolean CopyValues(object target, object source, Type sourceType)
        {
            if (target == null)
                return false;
            if (source == null)
                return false;

            Type targetType = target.GetType();

            FieldInfo[] fis = sourceType.GetFields();
            for (int j = 0; j < fis.Length; j++)
            {
                FieldInfo sourceField = fis[j];
                try
                {
                    // Each member is looked up by name on the target's runtime type. Any exception
                    // is swallowed, so one failing member does not stop the rest.
                    FieldInfo targetField = targetType.GetField(sourceField.Name);
                    if (targetField != null)
                    {
                        // The types must be identical. An int field is not copied into a long
                        // field, and a derived type is not copied into a base-type field.
                        if (targetField.FieldType == sourceField.FieldType)
                        {
                            targetField.SetValue(target, sourceField.GetValue(source));
                        }
                    }
                }
                catch
                {

                }
            }

            PropertyInfo[] pis = sourceType.GetProperties();
            for (int j = 0; j < pis.Length; j++)
            {
                PropertyInfo sourceProperty = pis[j];
                try
                {
                    PropertyInfo targetProperty = targetType.GetProperty(sourceProperty.Name);
                    if (targetProperty != null)
                    {
                        if (targetProperty.PropertyType == sourceProperty.PropertyType)
                        {
                            // Read-only target properties and write-only source properties are
                            // skipped. Indexed properties throw on GetValue, and that error is
                            // swallowed by the catch.
                            if (targetProperty.CanWrite)
                                if (sourceProperty.CanRead)
                                    targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
                        }
                    }
                }
                catch
                {

                }
            }

            return true;
        }
    }
}
