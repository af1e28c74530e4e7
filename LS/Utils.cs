using System;

namespace LS
{
    public static class Utils
    {
        /// <summary>
        /// The database value as T, or T's default for a DBNull or null.
        /// </summary>
        public static T FixDbNull<T>(object value)
        {
            if (value == null || value == DBNull.Value)
                return default(T);
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
