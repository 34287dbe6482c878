using System;

namespace Utils
{
    /// <summary>
    /// Helpers for working with enum values.
    /// </summary>
    public static class EnumTools
    {
        /// <summary>
        /// Returns the name of the given enum value.
        /// </summary>
        /// <typeparam name="T">An enum type.</typeparam>
        /// <param name="enumToString">The enum value.</param>
        /// <returns>The name of the value.</returns>
        public static string EnumToString<T>(T enumToString) where T : struct, IConvertible
        {
            // The constraint cannot require an enum, so it is checked at runtime and a non-enum
            // struct throws.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            // Enum.GetName returns null for a value with no named member, such as an undefined
            // cast or a combined flag value.
            return Enum.GetName(typeof(T), enumToString);
        }
    }
}
