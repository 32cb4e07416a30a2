using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telsalin.Shared
{
    partial class Module1
    {
        // Saved objects by handle; handle 0 (null) is no object.
        static readonly List<object> saved = new List<object> { null };
        static readonly Stack<int> freed = new Stack<int>();

        [ThreadStatic]
        internal static Exception LastException;

        unsafe internal static void* SaveObject(object o)
        {
            if (o == null)
                return null;
            lock (saved) {
                int h = freed.Count > 0 ? freed.Pop() : saved.Count;
                if (h == saved.Count)
                    saved.Add(o);
                else
                    saved[h] = o;
                return (void*)h;
            }
        }

        unsafe internal static object GetSavedObject(void* handle)
        {
            lock (saved)
                return saved[(int)handle];
        }

        /// <summary>Frees the handle and returns its object.</summary>
        unsafe internal static object DeleteSavedObject(void* handle)
        {
            lock (saved) {
                object o = saved[(int)handle];
                if (handle != null) {
                    saved[(int)handle] = null;
                    freed.Push((int)handle);
                }
                return o;
            }
        }

        /// <summary>
        /// The element type of a simple pocket that holds values of type t, or -1 when they go in
        /// nested or .NET object pockets. An enum counts as its underlying integer type.
        /// </summary>
        static int PockElementType(Type t)
        {
            if (t == typeof(Dec128))
                return 12;
            switch (Type.GetTypeCode(t)) {
            case TypeCode.Boolean: return 1;
            case TypeCode.SByte: return 2;
            case TypeCode.Byte: case TypeCode.Int16: return 3;
            case TypeCode.UInt16: case TypeCode.Int32: return 4;
            case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: case TypeCode.Single: case TypeCode.Double: return 5;
            case TypeCode.Char: return 8;
            case TypeCode.Decimal: return 12;
            }
            return -1;
        }

        /// <summary>
        /// The pocket for a .NET value, in workspace memory: a simple scalar or array (a String is
        /// a character vector), an array of anything else nested, any other object (null too) as a
        /// .NET object pocket. Returns its 32-bit address.
        /// </summary>
        unsafe internal static int ObjectToPock(sTelsalinInterfaces* sdyalog, object o)
        {
            Array a = o is string s ? s.ToCharArray() : o as Array;
            int eltype = PockElementType(a != null ? a.GetType().GetElementType() : o?.GetType());
            int kind = a == null && eltype < 0 ? 1 : eltype < 0 ? 7 : 15;
            int rank = a != null ? a.Rank : 0;
            uint n = a != null ? (uint)a.Length : 1;
            if (a != null && eltype < 0)
                eltype = 6;
            uint bytes = 12 + (uint)rank * 4 + (kind == 1 ? 4 : eltype == 1 ? (n + 7) / 8 : n * (uint)new[] { 1, 0, 1, 2, 4, 8, 4, 1, 2, 4, 0, 0, 16 }[eltype]);
            byte* p = (byte*)Marshal.GetDelegateForFunctionPointer<AllocateFn>(sdyalog->Allocate)(bytes);
            *(uint*)p = bytes;
            *(int*)(p + 8) = kind | rank << 4 | (kind == 1 ? 0 : eltype) << 8;
            for (int r = 0; r < rank; r++)
                *(int*)(p + 12 + r * 4) = a.GetLength(r);
            byte* data = p + 12 + rank * 4;
            if (kind == 1)
                *(int*)data = (int)SaveObject(o);
            uint i = 0;
            foreach (object v in a ?? new[] { o }) {
                switch (kind == 1 ? 0 : eltype) {
                case 1: if ((bool)v) data[i >> 3] |= (byte)(0x80 >> (int)(i & 7)); break;
                case 2: ((sbyte*)data)[i] = Convert.ToSByte(v); break;
                case 3: ((short*)data)[i] = Convert.ToInt16(v); break;
                case 4: ((int*)data)[i] = Convert.ToInt32(v); break;
                case 5: ((double*)data)[i] = Convert.ToDouble(v); break;
                case 6: ((int*)data)[i] = ObjectToPock(sdyalog, v); break;
                case 8: ((char*)data)[i] = (char)v; break;
                case 12: ((apldecf128*)data)[i] = (v is Dec128 d ? d : new Dec128((decimal)v)).value; break;
                }
                i++;
            }
            return (int)(long)p;
        }

        /// <summary>
        /// The exception behind any TargetInvocationException wrappers; it becomes the bridge's
        /// last exception.
        /// </summary>
        internal static Exception GetInnerException(Exception e)
        {
            while (e is System.Reflection.TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return LastException = e;
        }

        /// <summary>Keeps e as the last exception and gives the APL error for it, 90.</summary>
        unsafe internal static int ReturnException(sTelsalinInterfaces* sdyalog, Exception e)
        {
            GetInnerException(e);
            return 90;
        }

        /// <summary>The type of that name in the assembly saved as ac, or null.</summary>
        unsafe internal static Type _IsType(void* ac, byte* name)
        {
            return ((System.Reflection.Assembly)GetSavedObject(ac)).GetType(new string((sbyte*)name));
        }

        /// <summary>
        /// The argument as the parameters of m, or null when it does not fit them: no argument for
        /// no parameters, the whole argument for one, and for more a vector with one item a
        /// parameter (el the item's index).
        /// </summary>
        unsafe internal static object[] CoerceParameters(sTelsalinInterfaces* sdyalog, System.Reflection.MethodBase m, LOCALP* args)
        {
            System.Reflection.ParameterInfo[] pi = m.GetParameters();
            object[] pa = new object[pi.Length];
            Pocket* p = args == null ? null : (Pocket*)(uint)args->pocket;
            if (p == null)
                return pi.Length == 0 ? pa : null;
            int flags = *(int*)((byte*)p + 8);
            if (pi.Length == 0 || pi.Length > 1 && ((flags >> 4 & 15) != 1 || global::Module1.Bound(p) != pi.Length))
                return null;
            for (int i = 0; i < pi.Length; i++) {
                int el = pi.Length == 1 ? -1 : i;
                Pocket* q = el >= 0 && (flags >> 8 & 15) == 6 ? (Pocket*)*(uint*)((byte*)p + 16 + i * 4) : p;
                Type t = pi[i].ParameterType;
                object v = (*(int*)((byte*)q + 8) & 15) == 1 ? global::Module1.PockToObject(sdyalog, q)
                    : global::Module1.PockToSimpleValueType(sdyalog, p, el, t, global::Module1.TypeIndex(t)) ?? global::Module1.PockToObject(sdyalog, q);
                if (v == null ? t.IsValueType : !t.IsInstanceOfType(v))
                    return null;
                pa[i] = v;
            }
            return pa;
        }

        /// <summary>
        /// The index of the first overload whose parameters the argument fits, or -1; callers
        /// pass first as 1.
        /// </summary>
        unsafe internal static int FindMatch(sTelsalinInterfaces* sdyalog, System.Reflection.MethodBase[] overloads, LOCALP* args, int first)
        {
            for (int i = 0; i < overloads.Length; i++)
                if (CoerceParameters(sdyalog, overloads[i], args) != null)
                    return i;
            return -1;
        }

        internal static System.IO.DirectoryInfo GetNetInstallDir(int is64bit)
        {
            return new System.IO.DirectoryInfo(System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"), "Microsoft.NET", is64bit != 0 ? "Framework64" : "Framework"));
        }
    }
}
