/*
 * Calls the bridge's native C-style helpers directly on unmanaged byte strings. Those helpers
 * cover string search, parsing and formatting, copying and comparing, printf format translation,
 * file reading, a per-thread context slot, and the bit and big-integer helpers. Each test builds
 * its strings with S, which records every buffer in held, and Dispose frees them all after the
 * test. xUnit makes a new instance for each test, so buffers are freed test by test. G and M are
 * the two classes the natives are taken from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Telsalin;
using Xunit;
using G = global::Module1;
using M = Telsalin.Shared.Module1;

public unsafe class NativesTests : IDisposable
{
    readonly List<IntPtr> held = new List<IntPtr>();

    // s's chars as bytes, terminated, in a buffer of at least size bytes.
    byte* S(string s, int size = 0)
    {
        // The size argument leaves room for appends, as S("ab", 8) does for gstrncat and gstrcat.
        IntPtr h = Marshal.AllocHGlobal(Math.Max(size, s.Length + 1));
        held.Add(h);
        byte* p = (byte*)h;
        // Each char is cut to its low byte, so only single-byte text comes through unchanged.
        for (int i = 0; i < s.Length; i++) p[i] = (byte)s[i];
        p[s.Length] = 0;
        return p;
    }

    static string Str(byte* p) => Marshal.PtrToStringAnsi((IntPtr)p);
    static void At(void* want, void* got) => Assert.Equal((IntPtr)want, (IntPtr)got);

    public void Dispose() { foreach (IntPtr h in held) Marshal.FreeHGlobal(h); }

    [DllImport("libpthread.so.0")]
    static extern IntPtr pthread_getspecific(uint key);
    [DllImport("libc")]
    static extern byte* mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    [Fact]
    public void StringNativesBindAndWork()
    {
        // With a count of 2 only "AB" and "ab" are compared, ignoring case, so they are equal.
        // With 3, 'c' sorts before 'd'.
        Assert.Equal(0, G.gstrnicmp(S("ABc"), S("abd"), 2));
        Assert.True(G.gstrnicmp(S("ABc"), S("abd"), 3) < 0);
        byte* n = S("-123x"), ep;
        // ep is left on the first char that was not parsed, the 'x' at offset 4.
        Assert.Equal(-123, M.gstrtol(n, &ep, 10));
        At(n + 4, ep);
        Assert.Equal(255, M.gstrtol(S("ff"), null, 16));
        Assert.Equal(1500.0, M.gstrtod(S("1.5e3"), null));
        byte* b = S("", 40);
        Assert.Equal("ff", Str(M.gitoa(255, b, 16)));
        Assert.Equal("-42", Str(M.gitoa(-42, b, 10)));
        Assert.Equal(77, M.gatoi(S(" 77x")));
        byte* h = S("hello");
        At(h + 1, G.gstrchr(h, (byte)'e'));
        At(h + 2, G.gstrpbrk(h, S("lo")));
        At(h + 3, G.gstrstr(h, S("lo")));
        byte* t = S("a,b"), sep = S(","), tok;
        // tok carries the position between calls, and passing null continues from it. The call
        // after the last token returns null and also clears tok.
        Assert.Equal("a", Str(G.gstrtok(t, sep, &tok)));
        Assert.Equal("b", Str(G.gstrtok(null, sep, &tok)));
        Assert.True(G.gstrtok(null, sep, &tok) == null && tok == null);
        Assert.Equal("abcd", Str(G.gstrncat(S("ab", 8), S("cdef"), 2)));
        // gstrdup returns a new buffer rather than its argument, so it is freed here because S did
        // not make it.
        byte* d = M.gstrdup(h);
        Assert.True(d != h && Str(d) == "hello");
        Marshal.FreeHGlobal((IntPtr)d);
        // FormatMessage writes into b and returns the length it wrote, which must match gstrlen of
        // that buffer.
        uint len = G.FormatMessage(0, null, 2, 0, b, 40, null);
        Assert.True(len > 0 && len == G.gstrlen(b));
        uint me = M.CurrentThreadId(), other = 0;
        var th = new Thread(() => other = M.CurrentThreadId());
        th.Start(); th.Join();
        Assert.True(me != 0 && other != 0 && me != other);
    }

    [Fact]
    public void GstrtodClearsErrnoFirst()
    {
        // 1e999 overflows a double and sets errno to ERANGE. The later good parse then reads 0,
        // which shows that gstrtod resets errno itself.
        M.gstrtod(S("1e999"), null);
        Assert.Equal(34, *M._errno());  // ERANGE
        M.gstrtod(S("2"), null);
        Assert.Equal(0, *M._errno());
    }

    [Fact]
    public void CopiesCountTheTerminator()
    {
        byte* d = S("", 16);
        // astrcpy and astrcat return the result's length plus its terminator: "abc" gives 4, and
        // "ab" plus "cd" gives 5.
        Assert.Equal(4u, M.astrcpy(d, S("abc")));
        Assert.Equal(5u, M.astrcat(S("ab", 8), S("cd")));
        Assert.Equal("abcd", Str(M.gstrcat(S("ab", 8), S("cd"))));
        Assert.Equal("", Str(M.gstrcpy(d, S(""))));
        // A count of 4 copies 3 chars and a terminator, so d becomes "abc", and d + 3 is its
        // terminator, of length 0.
        Assert.Equal("abc", Str(M.gstrncpy0(d, S("abcdef"), 4)));
        Assert.Equal((0u, 3u, 0u, 3u), (G.astrlen(d + 3), G.astrlen(d), G.gstrlen(d + 3), G.gstrlen(d)));
    }

    [Fact]
    public void MemsetAndMemchrStayWithinCount()
    {
        byte* d = S("abcd");
        G.amemset(d, (byte)'x', 3);
        // A count of 0 writes nothing, so only the first three bytes change.
        G.amemset(d, (byte)'y', 0);
        Assert.Equal("xxxd", Str(d));
        At(d + 3, G.amemchr(d, (byte)'d', 4));
        // With a count of 3, the 'd' at index 3 lies outside the search.
        Assert.True(G.amemchr(d, (byte)'d', 3) == null);
        Assert.True(G.amemchr(d, (byte)'x', 0) == null);
    }

    [Fact]
    public void ComparesGiveSignOnly()
    {
        // Results are clamped to -1, 0 or 1, and a shorter prefix sorts first.
        Assert.Equal(-1, G.gstricmp(S("ab"), S("abc")));
        Assert.Equal(0, G.gstricmp(S("aBc"), S("AbC")));
        Assert.Equal(1, G.gstricmp(S("z"), S("A")));
        // A string below 4 GiB, where the workspace is, against the heap's: far apart on 64-bit.
        byte* high = mmap((IntPtr)0x40000000, (UIntPtr)4096, 3, 0x22, -1, IntPtr.Zero);
        high[0] = (byte)'a';
        high[1] = 0x80;  // signed: below even the terminator
        // Because 0x80 counts as negative, the mapped "a" followed by 0x80 sorts below plain "a",
        // and "aa" sorts above it.
        Assert.Equal(-1, G.gstrcmp(high, S("a")));
        Assert.Equal(1, G.gstrcmp(S("aa"), high));
        Assert.Equal(1, G.gstrcmp(S("abz"), S("aba")));
        Assert.Equal(0, G.gstrcmp(S("abc"), S("abc")));
        Assert.Equal(-1, G.gstrcmp(S("ab"), S("abc")));
    }

    [Fact]
    public void TranslateFormatRewritesForWindows()
    {
        // %jd becomes %I64d, and the l of %ls and %lc is dropped. Other conversions, an empty
        // format and a trailing lone % are copied unchanged.
        foreach (var (from, to) in new[] { ("%jd", "%I64d"), ("%ls|%lc", "%s|%c"), ("%lld", "%lld"),
            ("%ld %-5.2f", "%ld %-5.2f"), ("", ""), ("a%", "a%") })
        {
            // The output buffer is sized by TranslatedFormatSize applied to the same format before
            // translation.
            byte* f = S(from), o = S("", (int)M.TranslatedFormatSize(f));
            M.TranslateFormat(o, f);
            Assert.Equal(to, Str(o));
        }
    }

    [Fact]
    public void FormatSizesAndQualifiers()
    {
        Assert.Equal(8u, M.TranslatedFormatSize(S("%jd")));
        // Every % counts, including both of "%%", so "%%d%s" gives 3.
        Assert.Equal(3u, M.CountPercents(S("%%d%s")));
        Assert.Equal(QUALIFIER.QUAL_LENGTH, M.FormatQualifier((byte)'L'));
        Assert.Equal(QUALIFIER.QUAL_TYPE, M.FormatQualifier((byte)'X'));
        Assert.Equal(QUALIFIER.QUAL_NONE, M.FormatQualifier((byte)'*'));
    }

    [Fact]
    public void ReadUnicodeFileNeedsAMark()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".apl");
        try
        {
            // A UTF-8 mark, or UTF-16 (for which Encoding.Unicode writes its own mark), reads back
            // as text. UTF-8 without a mark, and a lone 0xFF byte, both give null.
            foreach (var (enc, want) in new (Encoding, string)[] { (new UTF8Encoding(true), "\u2374x"),
                (Encoding.Unicode, "\u2374x"), (new UTF8Encoding(false), null), (null, null) })
            {
                if (enc != null) File.WriteAllText(path, "\u2374x", enc);
                else File.WriteAllBytes(path, new byte[] { 0xFF });
                char[] got = G.__ReadUnicodeFile(path, -1);
                Assert.Equal(want, got == null ? null : new string(got));
            }
        }
        finally { File.Delete(path); }
        // After the delete the file no longer exists, and a missing file also gives null.
        Assert.Null(G.__ReadUnicodeFile(path, -1));
    }

    [Fact]
    public void DecfThreadContextAndIsFinite()
    {
        Assert.True(M.decf_thread_init());
        uint slot = M.decfTlsIndex;
        // A second init keeps the same pthread key rather than creating another.
        Assert.True(M.decf_thread_init());
        Assert.Equal(slot, M.decfTlsIndex);
        M.SetDecfThreadContext((decf_thread_context*)0x1234);
        // The context pointer is stored under that key for this thread and read back straight from
        // libpthread.
        Assert.Equal((IntPtr)0x1234, pthread_getspecific(slot));
        Assert.NotEqual(0, M.IsFinite(1.5));
        Assert.Equal(0, M.IsFinite(double.PositiveInfinity));
    }

    [Fact]
    public void ZeroBitCountsAndShift()
    {
        // 0x00010000 has only bit 16 set, so 32 - 17 = 15 zero bits lie above it, and 0 has all
        // 32.
        Assert.Equal(15, M.HighZeroBits(0x00010000));
        Assert.Equal(32, M.HighZeroBits(0));
        uint y = 12;
        // LowZeroBits also shifts its argument right by the count. 12 is binary 1100, which gives
        // 2 and leaves 3, while 0 gives 32 and leaves 0.
        Assert.Equal(2, M.LowZeroBits(&y));
        Assert.Equal(3u, y);
        y = 0x100;
        Assert.Equal(8, M.LowZeroBits(&y));
        Assert.Equal(1u, y);
        y = 0;
        Assert.Equal(32, M.LowZeroBits(&y));
        Assert.Equal(0u, y);
        uint top = 1;
        var b = new Bigint { wds = 1, x = &top };
        Assert.Equal(27, M.NormaliseShift(&b, 0));
        Assert.Equal(29, M.NormaliseShift(&b, 30));
    }

    [Fact]
    public void CompareBigintsByCountThenTopDown()
    {
        uint* a = stackalloc uint[] { 5, 7, 9 };
        uint* c = stackalloc uint[] { 6, 7, 9 };
        Bigint A(uint* x, int n) => new Bigint { wds = n, x = x };
        Bigint a3 = A(a, 3), a1 = A(a, 1), c3 = A(c, 3);
        // Differing word counts return their difference, 3 - 1 = 2. Equal counts compare from the
        // top word down, so 5 against 6 in the lowest word decides -1.
        Assert.Equal(2, M.CompareBigints(&a3, &a1));
        Assert.Equal(0, M.CompareBigints(&a3, &a3));
        Assert.Equal(-1, M.CompareBigints(&a3, &c3));
        Assert.Equal(1, M.CompareBigints(&c3, &a3));
    }
}
