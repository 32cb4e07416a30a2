using System;
using System.Runtime.InteropServices;

namespace Telsalin
{
    /// <summary>
    /// The interpreter's table for one workspace: unmanaged (cdecl) entries, called through the
    /// delegate types below.
    /// </summary>
    internal struct sTelsalinInterfaces
    {
        public IntPtr Allocate;         // AllocateFn
        public IntPtr CreateInstance;   // CreateInstanceFn
        public IntPtr Call;             // CallFn
        public IntPtr RunThread;        // RunThreadFn
    }

    /// <summary>A zeroed pocket of bytes bytes in the workspace, below 4 GiB.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate void* AllocateFn(uint bytes);

    /// <summary>Creates the APL instance behind the saved object o and gives its handle.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate int CreateInstanceFn(string className, void* o);

    /// <summary>
    /// Calls a function of a class on an instance (0: none) with one argument pocket (0: none) and
    /// leaves the result pocket in result; 0 or an APL error number.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate int CallFn(string className, string name, int instance, int argument, LOCALP* result);

    /// <summary>Runs the APL thread that map describes on the calling thread.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate void RunThreadFn(ThreadMap* map);

    /// <summary>
    /// An APL array in the workspace; it is only ever reached through byte offsets.
    /// </summary>
    internal struct Pocket
    {
    }

    internal struct LOCALP
    {
        public int pocket;      // 32-bit address of the pocket
    }

    /// <summary>IEEE 754 decimal128 in binary-integer encoding.</summary>
    internal struct apldecf128
    {
        public ulong lo;
        public ulong hi;
    }

    internal unsafe struct Bigint
    {
        public int wds;
        public uint* x;
    }

    internal unsafe struct ThreadMap
    {
        public void* ID;            // saved ThreadSync
        public void* request;       // saved delegate: the call waiting for this thread
        public void* result;
        public void* exception;
        public int etype;
    }

    internal struct decf_thread_context
    {
    }

    internal enum QUALIFIER
    {
        QUAL_NONE,
        QUAL_TYPE,
        QUAL_LENGTH
    }

    internal struct IUnknown
    {
    }
}
