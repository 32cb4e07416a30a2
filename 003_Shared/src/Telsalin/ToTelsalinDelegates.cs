/*
 * Builds the table through which the interpreter calls back into the bridge. Each of eight
 * Shared.Module1 handlers is wrapped in a cdecl delegate. The interpreter's Allocate entry gives a
 * block with one pointer-sized slot per delegate, and each delegate's native pointer is written to
 * the slot with its own index. The block's address is then kept in thunks as an int. The delegates
 * array must outlive any use of the table, because a pointer from GetFunctionPointerForDelegate
 * stays valid only while its delegate is alive.
 */
using System;
using System.Runtime.InteropServices;

namespace Telsalin
{
    /// <summary>
    /// The bridge's entry table for the interpreter, one function pointer a slot in the order of
    /// the delegate types below; the object keeps the delegates alive.
    /// </summary>
    internal unsafe class ToTelsalinDelegates
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate int CreateNetThread(sTelsalinInterfaces* sdyalog, void* vp);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate int AbortNetThread(void* vp, int del);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate int SortRefArray(sTelsalinInterfaces* sdyalog, void** handles, uint len, int up);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void* EnumeratorCreate(void* handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate int EnumeratorGet(sTelsalinInterfaces* sdyalog, void* handle, LOCALP* lp);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate int NetControlGetIUnknown(sTelsalinInterfaces* sdyalog, void* handle, IUnknown** ptr);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void* NetControlLoad(sTelsalinInterfaces* sdyalog, void* ac, byte* name, LOCALP* args, void** pInner);

        /// <summary>
        /// Slot order is array order. EnumeratorGet is used twice, with slot 4 holding GetNext and
        /// slot 5 holding GetAll, so reordering or inserting entries shifts every later slot the
        /// interpreter reads.
        /// </summary>
        readonly Delegate[] delegates = {
            new CreateNetThread(Shared.Module1._CreateNetThread),
            new AbortNetThread(Shared.Module1._AbortNetThread),
            new SortRefArray(Shared.Module1._SortRefArray),
            new EnumeratorCreate(Shared.Module1._EnumeratorCreate),
            new EnumeratorGet(Shared.Module1._EnumeratorGetNext),
            new EnumeratorGet(Shared.Module1._EnumeratorGetAll),
            new NetControlGetIUnknown(Shared.Module1._NetControlGetIUnknown),
            new NetControlLoad(Shared.Module1._NetControlLoad),
        };

        /// <summary>The table's 32-bit address in workspace memory.</summary>
        internal int thunks;

        public ToTelsalinDelegates(sTelsalinInterfaces* sdyalog)
        {
            // The size is counted in bytes. With eight delegates and 8-byte pointers that is 64
            // bytes, or 32 bytes in a 32-bit process.
            IntPtr* table = (IntPtr*)Marshal.GetDelegateForFunctionPointer<AllocateFn>(sdyalog->Allocate)((uint)(delegates.Length * sizeof(IntPtr)));
            for (int i = 0; i < delegates.Length; i++)
                table[i] = Marshal.GetFunctionPointerForDelegate(delegates[i]);
            // The cast through long to int keeps only the low 32 bits. The address survives the
            // round trip only if Allocate returned memory below 4 GiB.
            thunks = (int)(long)table;
        }
    }
}
