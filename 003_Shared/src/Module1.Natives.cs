/*
 * Declares C runtime character and string functions from msvcrt, all with the cdecl convention,
 * and FormatMessageA from kernel32. They serve code that works on null-terminated byte strings.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// The character functions take and return a character code as an int, as in C; toupper and
    /// tolower return a code that has no case unchanged.
    /// </summary>
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int tolower(int c);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int toupper(int c);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int isalpha(int c);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int isdigit(int c);
    /// <summary>
    /// Pointer arguments are null-terminated byte strings that must stay pinned or in unmanaged
    /// memory for the duration of the call. count limits the bytes compared or appended.
    /// </summary>
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int strnicmp(byte* s1, byte* s2, nuint count);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe int strncmp(byte* s1, byte* s2, nuint count);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe byte* strchr(byte* s, int c);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void* memchr(void* buf, int c, nuint count);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe byte* strrchr(byte* s, int c);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe uint strspn(byte* s1, byte* s2);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe uint strcspn(byte* s1, byte* s2);
    /// <summary>
    /// strtok keeps its position inside the C runtime between calls. A null s1 continues the
    /// previous string, and each call writes zero bytes into that string.
    /// </summary>
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe byte* strtok(byte* s1, byte* s2);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe byte* strncat(byte* s1, byte* s2, nuint count);
    /// <summary>
    /// EntryPoint binds the C names strpbrk and strstr to these managed names.
    /// </summary>
    [DllImport("msvcrt", EntryPoint = "strpbrk", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe byte* NativeStrpbrk(byte* s1, byte* s2);
    [DllImport("msvcrt", EntryPoint = "strstr", CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe byte* NativeStrstr(byte* s1, byte* s2);
    /// <summary>
    /// No calling convention is given here, so FormatMessageA uses the platform default, Winapi.
    /// </summary>
    [DllImport("kernel32")]
    internal static extern unsafe uint FormatMessageA(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, byte* lpBuffer, uint nSize, byte** Arguments);
}
