using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telsalin
{
    /// <summary>
    /// What the APL-built .NET classes call: one object a class, calling its functions in the
    /// class's workspace through the interpreter's table.
    /// </summary>
    public unsafe class ToTelsalin
    {
        // The interpreter's table for each workspace, from Telsalin.Interpreter.Start in the
        // assembly telsalin, which is loaded, not linked.
        static readonly Dictionary<string, IntPtr> tables = new Dictionary<string, IntPtr>();

        readonly sTelsalinInterfaces* sdyalog;
        readonly string className;

        public ToTelsalin(System.Reflection.Assembly assembly, string workspace, string className, int version, Type type, object arg5, object arg6)
        {
            lock (tables) {
                if (!tables.TryGetValue(workspace, out IntPtr table))
                    tables[workspace] = table = (IntPtr)Type.GetType("Telsalin.Interpreter, telsalin", true).GetMethod("Start").Invoke(null, new object[] { workspace });
                sdyalog = (sTelsalinInterfaces*)table;
            }
            this.className = className;
        }

        /// <summary>
        /// Calls the class's function name on an instance (0: none) with args as one pocket (null:
        /// no argument; an object[] is a vector with one item a parameter) and gives the result as
        /// resultType (null: no result). APL error 90 throws the bridge's last .NET exception,
        /// any other error an ExternalException with its number.
        /// </summary>
        public object Call(string name, string member, int instance, object args, Type resultType)
        {
            LOCALP result;
            result.pocket = 0;
            int argument = args == null ? 0 : Shared.Module1.ObjectToPock(sdyalog, args);
            int error = Marshal.GetDelegateForFunctionPointer<CallFn>(sdyalog->Call)(className, name, instance, argument, &result);
            if (error == 90)
                throw Shared.Module1.LastException;
            if (error != 0)
                throw new ExternalException("APL error " + error + " in " + className + "." + name, error);
            if (resultType == null || result.pocket == 0)
                return null;
            Pocket* p = (Pocket*)(uint)result.pocket;
            return global::Module1.PockToSimpleValueType(sdyalog, p, -1, resultType, global::Module1.TypeIndex(resultType)) ?? global::Module1.PockToObject(sdyalog, p);
        }

        /// <summary>The handle of the APL instance that the interpreter creates behind o.</summary>
        public int CreateInstance(object o)
        {
            return Marshal.GetDelegateForFunctionPointer<CreateInstanceFn>(sdyalog->CreateInstance)(className, Shared.Module1.SaveObject(o));
        }
    }
}
