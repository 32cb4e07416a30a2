using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telsalin
{
    /// <summary>
    /// Compares indexes into objects by two operator methods: before(a, b) puts a first,
    /// after(a, b) puts it last; ties keep index order, as a grade does.
    /// </summary>
    internal class RefComparer : IComparer<int>
    {
        readonly object[] objects;
        readonly MethodInfo before, after;

        public RefComparer(object[] objects, MethodInfo before, MethodInfo after)
        {
            this.objects = objects;
            this.before = before;
            this.after = after;
        }

        public int Compare(int a, int b)
        {
            object[] pair = { objects[a], objects[b] };
            if ((bool)before.Invoke(null, pair))
                return -1;
            if ((bool)after.Invoke(null, pair))
                return 1;
            return a.CompareTo(b);
        }
    }
}
