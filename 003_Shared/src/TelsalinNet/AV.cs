using System;

namespace TelsalinNet
{
    /// <summary>
    /// The interpreter's atomic vector. Its table is the interpreter's own and is not held here:
    /// this stand-in maps index i to character i (Latin-1).
    /// </summary>
    internal static class AV
    {
        internal static Char ToUnicode(Int32 i)
        {
            return (Char)i;
        }
    }

    internal static class Utils
    {
        /// <summary>The caller asked for System.Array or an array type.</summary>
        internal static bool Type_IsSystemArray(System.Type t)
        {
            return t == typeof(Array) || t.IsArray;
        }
    }
}
