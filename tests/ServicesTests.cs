/*
 * Exercises each service of the table: converting .NET values to APL arrays and back, enumerating,
 * sorting by comparison operators, running delegates on .NET threads and aborting them, hosting
 * WinForms controls, and registering APL compilers in machine.config. The static fields start the
 * interpreter once for the whole class, so every test shares one table. Objects cross the boundary
 * as handles from SaveObject and are read back with GetSavedObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Telsalin;
using Xunit;
using Bridge = Telsalin.Shared.Module1;

/// <summary>The services the interpreter calls, made as it calls them: through the bridge's entry table.</summary>
public unsafe class ServicesTests
{
    static readonly IntPtr table = Interpreter.Start("aplclasses1");
    /// <summary>
    /// The same table pointer is also read as the interface struct that the conversions take.
    /// </summary>
    static readonly sTelsalinInterfaces* sd = (sTelsalinInterfaces*)table;

    /// <summary>Entry i of the bridge's table that the interpreter took at start.</summary>
    static T Entry<T>(int i) => Marshal.GetDelegateForFunctionPointer<T>(((IntPtr*)(uint)Interpreter.Thunks[table])[i]);

    /// <summary>
    /// Converts a pocket, passed as a 32-bit int, back into a .NET object.
    /// </summary>
    static object Object(int pocket) => Module1.PockToObject(sd, (Pocket*)(uint)pocket);

    [Fact]
    public void ValuesBecomeAplArraysAndBack()
    {
        object o = new object();
        // Each of these round-trips to an equal value, with arrays and matrices compared by
        // content.
        foreach (object v in new object[] { 7, 2.5, true, "abc", 'x', new[] { 1, 2, 3 }, new[] { true, false, true }, new[,] { { 1, 2 }, { 3, 4 } }, new Dec128(1.5), new int[0], o, null })
            Assert.Equal(v, Object(Bridge.ObjectToPock(sd, v)));
        // Mixed arrays widen: the byte comes back as an int and the float array as a double array.
        Assert.Equal(new object[] { 1, "ab", o, new[] { 1.5 } }, Object(Bridge.ObjectToPock(sd, new object[] { (byte)1, "ab", o, new[] { 1.5f } })));
        // A decimal comes back as a Dec128, not a decimal.
        Assert.Equal(new Dec128(0.25m), Object(Bridge.ObjectToPock(sd, 0.25m)));
    }

    [Fact]
    public void EnumeratorsWalkACollection()
    {
        // Entry 3 wraps the saved collection in an enumerator. Entry 4 yields the next item, and
        // entry 5 yields the remaining items as an array.
        void* e = Entry<ToTelsalinDelegates.EnumeratorCreate>(3)(Bridge.SaveObject(new List<string> { "a", "b", "c" }));
        LOCALP lp;
        Assert.Equal(0, Entry<ToTelsalinDelegates.EnumeratorGet>(4)(sd, e, &lp));
        Assert.Equal("a", Object(lp.pocket));
        Assert.Equal(0, Entry<ToTelsalinDelegates.EnumeratorGet>(5)(sd, e, &lp));
        Assert.Equal(new object[] { "b", "c" }, Object(lp.pocket));
        // A value that cannot be enumerated gives null instead of an enumerator.
        Assert.True(null == Entry<ToTelsalinDelegates.EnumeratorCreate>(3)(Bridge.SaveObject(5)));
    }

    static int Sort(object[] objects, int up, out int[] order)
    {
        void** handles = stackalloc void*[objects.Length];
        for (int i = 0; i < objects.Length; i++)
            handles[i] = Bridge.SaveObject(objects[i]);
        // Entry 2 overwrites the handle array in place with the sorted order of positions, which
        // Marshal.Copy reads back as ints.
        int error = Entry<ToTelsalinDelegates.SortRefArray>(2)(sd, handles, (uint)objects.Length, up);
        order = new int[objects.Length];
        Marshal.Copy((IntPtr)handles, order, 0, order.Length);
        return error;
    }

    [Fact]
    public void ObjectsSortByTheirOperators()
    {
        object[] spans = { TimeSpan.FromHours(3), TimeSpan.FromHours(1), TimeSpan.FromHours(3), TimeSpan.FromHours(2) };
        Assert.Equal(0, Sort(spans, 1, out int[] up));
        // Ascending 1h, 2h, 3h, 3h gives 1, 3, 0, 2 and descending gives 0, 2, 3, 1, so the equal
        // spans keep their first order in both directions.
        Assert.Equal(new[] { 1, 3, 0, 2 }, up);
        Assert.Equal(0, Sort(spans, 0, out int[] down));
        Assert.Equal(new[] { 0, 2, 3, 1 }, down);
        // Strings fail with error 90 instead of being sorted.
        Assert.Equal(90, Sort(new object[] { "b", "a" }, 1, out _));
    }

    static ThreadMap* Run(Func<object> call)
    {
        // The map starts zeroed so result, etype and ID read as unset until the thread fills them
        // in; the polling below depends on that.
        ThreadMap* map = (ThreadMap*)Marshal.AllocHGlobal(sizeof(ThreadMap));
        *map = default(ThreadMap);
        map->request = Bridge.SaveObject(call);
        // Entry 0 starts the saved delegate on a .NET thread and returns 1; the map is filled in
        // later, which is why the test polls.
        Assert.Equal(1, Entry<ToTelsalinDelegates.CreateNetThread>(0)(sd, map));
        return map;
    }

    [Fact]
    public void NetThreadsRunAplThreads()
    {
        ThreadMap* done = Run(() => 42);
        ThreadMap* failed = Run(() => { throw new InvalidOperationException("no"); });
        // Polls for up to 500 × 10 ms, five seconds, until the first call has a result and the
        // second has an error type.
        for (int i = 0; i < 500 && (done->result == null || failed->etype == 0); i++)
            Thread.Sleep(10);
        Assert.Equal(42, Bridge.GetSavedObject(done->result));
        // A thrown exception sets etype to 90 and saves the exception object itself.
        Assert.Equal(90, failed->etype);
        Assert.IsType<InvalidOperationException>(Bridge.GetSavedObject(failed->exception));

        ThreadMap* blocked = Run(() => { Thread.Sleep(Timeout.Infinite); return null; });
        Thread.Sleep(100);
        // Entry 1 aborts the thread that is blocked forever, returns 1 and clears its ID.
        Assert.Equal(1, Entry<ToTelsalinDelegates.AbortNetThread>(1)(blocked, 1));
        Assert.True(blocked->ID == null);
    }

    [Fact]
    public void TheEntryTableCallsTheBridge()
    {
        // Thunks found through the delegate saved for sd give a table whose entry 3 also makes an
        // enumerator.
        int thunks = Bridge.GetThunksFromSavedDelegate(Bridge.GetDelegate(sd));
        void* e = Marshal.GetDelegateForFunctionPointer<ToTelsalinDelegates.EnumeratorCreate>(((IntPtr*)(uint)thunks)[3])(Bridge.SaveObject(new[] { 1 }));
        Assert.IsAssignableFrom<System.Collections.IEnumerator>(Bridge.GetSavedObject(e));
    }

    [Fact]
    public void WinFormsControlsAreHosted()
    {
        void* ac = Bridge.SaveObject(typeof(Control).Assembly);
        byte[] name = System.Text.Encoding.ASCII.GetBytes("System.Windows.Forms.Control\0");
        var load = Entry<ToTelsalinDelegates.NetControlLoad>(7);
        void* inner;
        // none passes no arguments; five passes the text followed by four numbers.
        LOCALP none = default(LOCALP), five = new LOCALP { pocket = Bridge.ObjectToPock(sd, new object[] { "hello", 1, 2, 30, 40 }) };
        fixed (byte* n = name) {
            // Entry 7 returns the container and, through inner, the control placed inside it.
            Assert.IsType<TelsalinControlContainer>(Bridge.GetSavedObject(load(sd, ac, n, &none, &inner)));
            Assert.IsType<Control>(Bridge.GetSavedObject(inner));
            var container = (TelsalinControlContainer)Bridge.GetSavedObject(load(sd, ac, n, &five, &inner));
            var control = (Control)Bridge.GetSavedObject(inner);
            // The first argument became the control's Text, and the control fills its container.
            Assert.Equal("hello", control.Text);
            Assert.Equal(DockStyle.Fill, control.Dock);
            Assert.Same(container, control.Parent);
            Assert.NotEqual(0, Bridge.WinFormsGetControlHandle(control));
            IUnknown* unknown;
            // Entry 6 returns 0 and sets a COM IUnknown for the control.
            Assert.Equal(0, Entry<ToTelsalinDelegates.NetControlGetIUnknown>(6)(sd, inner, &unknown));
            Assert.True(unknown != null);
        }
        // An unknown type name gives null instead of a container.
        fixed (byte* n = System.Text.Encoding.ASCII.GetBytes("No.Such.Control\0"))
            Assert.True(null == load(sd, ac, n, &none, &inner));
    }

    [Fact]
    public void AplSupportIsRegisteredOnce()
    {
        // A temporary windir holds a minimal machine.config, so the registration edits a file the
        // test owns.
        string windir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string config = Path.Combine(windir, "Microsoft.NET", "Framework", "v2.0.50727", "config", "machine.config");
        Directory.CreateDirectory(Path.GetDirectoryName(config));
        File.WriteAllText(config, "<configuration><system.web><compilation><compilers/></compilation></system.web></configuration>");
        Environment.SetEnvironmentVariable("windir", windir);
        try {
            // Both calls return 1, and the checks below find each compiler entry only once, so the
            // second call adds no duplicates.
            Assert.Equal(1, Bridge.AddAPLSupport(null));
            Assert.Equal(1, Bridge.AddAPLSupport(null));
            XmlDocument doc = new XmlDocument();
            doc.Load(config);
            foreach (string compilers in new[] { "/configuration/system.web/compilation/compilers", "/configuration/system.codedom/compilers" })
                foreach (string ext in new[] { ".apl", ".dws" })
                    Assert.Equal(1, doc.SelectNodes(compilers + "/compiler[@language='telsalin' and @extension='" + ext + "']").Count);
            // Registration also sets compilation debug to true and the process model's user name
            // to SYSTEM.
            Assert.Equal("true", doc.SelectSingleNode("/configuration/system.web/compilation/@debug").Value);
            Assert.Equal("SYSTEM", doc.SelectSingleNode("/configuration/system.web/processModel/@userName").Value);
        } finally {
            // Removes the temporary tree even when a check fails.
            Directory.Delete(windir, true);
        }
    }
}
