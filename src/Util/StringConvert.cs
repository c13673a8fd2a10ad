/*
 * Converts values to and from strings by trying, in order, primitive types, enums, types
 * implementing IStringConvertible and finally a TypeConverter. TryParseString and ToString follow
 * the same order. The two CanConvert methods report whether a type falls into one of these cases
 * without converting anything. Primitives use the invariant culture in both directions, so a
 * written value parses back the same.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;


namespace Ixtarex.Util
{
    /// <summary>
    /// Implementations parse into the existing object and report whether parsing succeeded.
    /// </summary>
    public interface IStringConvertible <T>
    {
        bool FromString(string str);
        string ToString();
    }

    public static class StringConvert
    {
        public static bool TryParseString<T>(string stringValue, ref T value)
        {
            Type valueType = typeof(T);
            try
            {
                if (valueType.IsPrimitive)
                {
                    // With the invariant culture, "1.5" parses as one and a half for double on any
                    // machine.
                    value = (T)Convert.ChangeType(stringValue, valueType, CultureInfo.InvariantCulture);
                    return true;
                }

                if (valueType.IsEnum)
                {
                    // Case-sensitive; accepts member names, comma-separated names or a numeric
                    // string.
                    value = (T)Enum.Parse(valueType, stringValue);
                    return true;
                }

                // This branch needs an existing instance: a null reference skips it and falls
                // through to the type converter.
                IStringConvertible<T> stringConvertible = value as IStringConvertible<T>;
                if (stringConvertible != null)
                {
                    // FromString changes the existing object; a struct is changed in its box, which is
                    // copied back when parsing succeeds.
                    bool parsed = stringConvertible.FromString(stringValue);
                    if (parsed)
                        value = (T)stringConvertible;
                    return parsed;
                }

                TypeConverter tc = TypeDescriptor.GetConverter(valueType);
                if (tc != null && tc.CanConvertFrom(typeof(string)))
                {
                    value = (T)tc.ConvertFrom(stringValue);
                    return true;
                }                
            }
            catch
            {
                // Any exception from a conversion step reports failure and leaves value as it was,
                // except where FromString has already changed a reference object.
                return false;
            }

            return false;
        }

        public static string ToString<T>(T value)
        {
            Type valueType = typeof(T);

            // Primitives and enums are written in the invariant culture, as TryParseString reads
            // them.
            if (valueType.IsPrimitive || valueType.IsEnum)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            IStringConvertible<T> stringConvertible = value as IStringConvertible<T>;
            if (stringConvertible != null)
            {
                return stringConvertible.ToString();
            }

            // A null value takes the converter of its declared type.
            TypeConverter tc = value == null ? TypeDescriptor.GetConverter(valueType) : TypeDescriptor.GetConverter(value);
            if (tc != null && tc.CanConvertTo(typeof(string)))
            {
                return (string)tc.ConvertTo(value, typeof(string));
            }

            //Default behaviour
            return value.ToString();
        }

        public static bool CanConvertTostring(Type type)
        {
            if (type.IsPrimitive || type.IsEnum)
            {
                return true;
            }

            Type stringConvertibleType = typeof(IStringConvertible<>);
            // Builds IStringConvertible of the type itself, so only types convertible to their own
            // type pass this check.
            stringConvertibleType = stringConvertibleType.MakeGenericType(type);

            if (stringConvertibleType.IsAssignableFrom(type))
            {
                return true;
            }

            TypeConverter tc = TypeDescriptor.GetConverter(type);
            if (tc != null && tc.CanConvertTo(typeof(string)))
            {
                return true;
            }

            // The last case: a public ToString declared anywhere other than object counts as a
            // string form.
            MethodInfo toStringMethod = type.GetMethod("ToString", BindingFlags.Instance|BindingFlags.Public);
            if(toStringMethod.DeclaringType != typeof(object))
            {
                return true;
            }

            return false;
        }

        //Copied for upper function
        public static bool CanConvertFromString(Type type)
        {
            if (type.IsPrimitive || type.IsEnum)
            {
                return true;
            }

            Type stringConvertibleType = typeof(IStringConvertible<>);
            stringConvertibleType = stringConvertibleType.MakeGenericType(type);
            // Checks only the type, while TryParseString also needs a non-null instance to use
            // this path for reference types.
            if (stringConvertibleType.IsAssignableFrom(type))
            {
                return true;
            }

            TypeConverter tc = TypeDescriptor.GetConverter(type);
            if (tc != null && tc.CanConvertFrom(typeof(string)))
            {
                return true;
            }

            return false;
        }
    }
}
