/*
 * Declares C runtime conversion, copy and allocation functions from msvcrt, and thread and TLS
 * functions from kernel32. It also holds the TLS slot of the decimal-float thread context in two
 * static fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Telsalin.Shared
{
    partial class Module1
    {
        // The TLS slot of the decimal-float thread context, and whether it has been allocated.
        internal static uint decfTlsIndex;
        internal static int decfTlsAllocated;

        /// <summary>
        /// strncpy writes no terminating zero when src has count or more bytes, and pads the rest
        /// with zeros when src is shorter.
        /// </summary>
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern byte* strncpy(byte* dst, byte* src, nuint count);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern int atol(byte* cp);
        /// <summary>
        /// atoi and atol return 0 when the string does not start with digits.
        /// </summary>
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern int atoi(byte* cp);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern byte* itoa(int value, byte* str, int radix);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern byte* ltoa(int value, byte* str, int radix);
        /// <summary>
        /// _errno points at the calling thread's errno, which strtod, strtol and strtoul set to
        /// ERANGE on overflow. ep receives the position where parsing stopped.
        /// </summary>
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern int* _errno();
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern double strtod(byte* cp, byte** ep);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern uint strtoul(byte* cp, byte** ep, int @base);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern int strtol(byte* cp, byte** ep, int @base);
        /// <summary>
        /// Memory from malloc lies outside the garbage collector.
        /// </summary>
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        unsafe internal static extern void* malloc(nuint size);
        [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int _finite(double d);
        [DllImport("kernel32")]
        internal static extern uint GetCurrentThreadId();
        /// <summary>
        /// TlsAlloc returns 0xFFFFFFFF when no slot is free, and TlsSetValue returns nonzero on
        /// success.
        /// </summary>
        [DllImport("kernel32")]
        internal static extern uint TlsAlloc();
        [DllImport("kernel32")]
        unsafe internal static extern int TlsSetValue(uint index, void* value);
    }
}
