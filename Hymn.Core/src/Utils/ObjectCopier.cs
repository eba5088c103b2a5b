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

        public static Boolean CopyValues(object target, object source, Type sourceType)
        {
            if (target == null)
                return false;
            if (source == null)
                return false;

            Type t = target.GetType();

            FieldInfo[] fis = sourceType.GetFields();
            for (int j = 0; j < fis.Length; j++)
            {
                FieldInfo fi = fis[j];
                try
                {
                    FieldInfo pi = t.GetField(fi.Name);
                    if (pi != null)
                    {
                        if (pi.FieldType == fi.FieldType)
                        {
                            pi.SetValue(target, fi.GetValue(source));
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
                PropertyInfo pi = pis[j];
                try
                {
                    PropertyInfo p1 = t.GetProperty(pi.Name);
                    if (p1 != null)
                    {
                        if (p1.PropertyType == pi.PropertyType)
                        {
                            if (p1.CanWrite)
                                if (pi.CanRead)
                                    p1.SetValue(target, pi.GetValue(source, null), null);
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
