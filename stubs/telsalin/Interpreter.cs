// Stand-in for the Telsalin interpreter, the host program that loads the bridge and runs the APL
// workspaces behind the APL-built .NET classes. It is not the interpreter: it hands the bridge a
// table of entries for each workspace (allocate, create instance, call, run thread), keeps its
// pockets in memory below 4 GiB, and runs each workspace's functions from the C# class that
// stands in for that workspace (the other files in this folder).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Telsalin
{
    public static unsafe class Interpreter
    {
        // The workspaces this stand-in can load.
        static readonly Dictionary<string, Type> workspaces = new Dictionary<string, Type> {
            { "aplclasses1", typeof(APLClassesWorkspace) },
            { "aplclasses6", typeof(APLClassesWorkspace) },
            { "temp", typeof(TempWorkspace) },
        };

        // The bridge's entry table (GetDelegateThunks) for each table that Start gave.
        public static readonly Dictionary<IntPtr, int> Thunks = new Dictionary<IntPtr, int>();

        // APL instances by handle; 0 is no instance.
        static readonly List<object> instances = new List<object> { null };

        static byte* next, end;

        [DllImport("libc")]
        static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);
        [DllImport("libc")]
        static extern int munmap(IntPtr addr, UIntPtr length);

        /// <summary>
        /// A zeroed pocket of bytes bytes. The workspace grows in fresh anonymous mappings, which
        /// the kernel zeroes, placed below 4 GiB by trying one address hint after another.
        /// </summary>
        static void* Allocate(uint bytes)
        {
            lock (instances) {
                bytes = (bytes + 7) & ~7u;
                if (next + bytes > end) {
                    ulong size = Math.Max(bytes, 16u << 20);
                    for (ulong hint = 1ul << 28; next + bytes > end; hint += 1ul << 28) {
                        if (hint + size > 1ul << 32)
                            throw new OutOfMemoryException("no workspace memory below 4 GiB");
                        IntPtr m = mmap((IntPtr)(long)hint, (UIntPtr)size, 3 /* PROT_READ | PROT_WRITE */, 0x22 /* MAP_PRIVATE | MAP_ANONYMOUS */, -1, IntPtr.Zero);
                        if ((long)m == -1)
                            continue;
                        if ((ulong)m + size > 1ul << 32) {
                            munmap(m, (UIntPtr)size);
                            continue;
                        }
                        next = (byte*)m;
                        end = next + size;
                    }
                }
                void* p = next;
                next += bytes;
                return p;
            }
        }

        /// <summary>The interpreter's table for a workspace.</summary>
        public static IntPtr Start(string workspace)
        {
            Workspace w = new Workspace(workspaces[workspace]);
            GCHandle.Alloc(w); // the table points at its delegates: keep it for good
            lock (Thunks)
                Thunks[(IntPtr)w.table] = Shared.Module1.GetDelegateThunks(w.table);
            return (IntPtr)w.table;
        }

        sealed class Workspace
        {
            readonly Type code;
            internal readonly sTelsalinInterfaces* table;
            readonly Delegate[] entries;

            internal Workspace(Type code)
            {
                this.code = code;
                entries = new Delegate[] { new AllocateFn(Allocate), new CreateInstanceFn(CreateInstance), new CallFn(Call), new RunThreadFn(RunThread) };
                table = (sTelsalinInterfaces*)Allocate((uint)sizeof(sTelsalinInterfaces));
                table->Allocate = Marshal.GetFunctionPointerForDelegate(entries[0]);
                table->CreateInstance = Marshal.GetFunctionPointerForDelegate(entries[1]);
                table->Call = Marshal.GetFunctionPointerForDelegate(entries[2]);
                table->RunThread = Marshal.GetFunctionPointerForDelegate(entries[3]);
            }

            // The workspace class's nested class named as the APL class, less its namespace.
            Type Class(string className)
            {
                return code.GetNestedType(className.Substring(className.LastIndexOf('.') + 1));
            }

            /// <summary>The APL instance of the class behind the saved object o.</summary>
            int CreateInstance(string className, void* o)
            {
                object instance = Activator.CreateInstance(Class(className), Shared.Module1.GetSavedObject(o));
                lock (instances) {
                    instances.Add(instance);
                    return instances.Count - 1;
                }
            }

            /// <summary>
            /// Runs the function with the argument's items as its parameters; VALUE ERROR (6) when
            /// the class has no such function, 90 for a .NET exception.
            /// </summary>
            int Call(string className, string name, int instance, int argument, LOCALP* result)
            {
                MethodInfo m = Class(className)?.GetMethod(name);
                if (m == null)
                    return 6;
                try {
                    object a = argument == 0 ? null : global::Module1.PockToObject(table, (Pocket*)(uint)argument);
                    int n = m.GetParameters().Length;
                    object r = m.Invoke(m.IsStatic ? null : instances[instance], n == 0 ? null : n == 1 ? new[] { a } : (object[])a);
                    if (m.ReturnType != typeof(void))
                        result->pocket = Shared.Module1.ObjectToPock(table, r);
                    return 0;
                } catch (Exception e) {
                    return Shared.Module1.ReturnException(table, e);
                }
            }

            /// <summary>Runs the call that the map carries and leaves its result or exception there.</summary>
            void RunThread(ThreadMap* map)
            {
                try {
                    Shared.Module1.SetRequestResult(map, ((Delegate)Shared.Module1.GetSavedObject(map->request)).DynamicInvoke());
                } catch (Exception e) {
                    Shared.Module1.SetRequestException(map, Shared.Module1.GetInnerException(e));
                }
            }
        }
    }
}
