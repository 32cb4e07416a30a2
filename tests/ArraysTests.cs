/*
 * Tests how pockets become .NET values. Most pockets are made through ObjectToPock in the
 * aplclasses1 workspace; some are laid out byte by byte. Each one is read back through
 * PockToSimpleValueType with an element index (-1 for the whole array) and a target type.
 */
using System;
using Telsalin;
using Xunit;

/// <summary>APL arrays become .NET values (Module1.PockToSimpleValueType and its converters).</summary>
public unsafe class ArraysTests
{
    /// <summary>
    /// Static, so Start runs once and every test shares its table. Pock allocates its pockets
    /// through that table.
    /// </summary>
    static readonly sTelsalinInterfaces* sd = (sTelsalinInterfaces*)Interpreter.Start("aplclasses1");

    /// <summary>
    /// ObjectToPock gives the address as an int. Casting through uint zero-extends it, so an
    /// address at or above 2 GiB does not become a negative, sign-extended pointer.
    /// </summary>
    static Pocket* Pock(object o) => (Pocket*)(uint)Telsalin.Shared.Module1.ObjectToPock(sd, o);

    static object Value(Pocket* p, int el, Type t) => Module1.PockToSimpleValueType(sd, p, el, t, Module1.TypeIndex(t));

    /// <summary>A simple pocket laid out by hand: flags, shape, then the data bytes.</summary>
    static object Value(int eltype, int[] shape, byte[] data, int el, Type t)
    {
        // The first 8 bytes stay zero, the flags word sits at offset 8, the shape starts at 12
        // with 4 bytes per axis, and the data follows. For shape {3} and one data byte that makes
        // 17 bytes, with the data at offset 16.
        byte[] b = new byte[12 + shape.Length * 4 + data.Length];
        // For eltype 1 and rank 1 the flags word is 15 | 16 | 256 = 287.
        BitConverter.GetBytes(15 | shape.Length << 4 | eltype << 8).CopyTo(b, 8);
        for (int r = 0; r < shape.Length; r++)
            BitConverter.GetBytes(shape[r]).CopyTo(b, 12 + r * 4);
        data.CopyTo(b, 12 + shape.Length * 4);
        // fixed pins the array while Value reads it, so the pocket is valid only during this call.
        fixed (byte* p = b)
            return Value((Pocket*)p, el, t);
    }

    [Fact]
    public void PocketsBecomeTheValuesAsked()
    {
        Assert.Equal(new[] { 1, 2, 3 }, Value(Pock(new[] { 1, 2, 3 }), -1, typeof(int[])));
        Assert.Equal(2.5, Value(Pock(2.5), -1, typeof(double)));
        Assert.Equal(true, Value(Pock(true), -1, typeof(bool)));
        Assert.Equal(new[,] { { 'a', 'b' }, { 'c', 'd' } }, Value(Pock(new[,] { { 'a', 'b' }, { 'c', 'd' } }), -1, typeof(char[,])));
        // el 1 picks the second item of the nested vector.
        Assert.Equal("ab", Value(Pock(new object[] { 1, "ab" }), 1, typeof(string)));
    }

    [Fact]
    public void ElementsAreChosenByEl()
    {
        Pocket* p = Pock(new short[] { 5, 6, 7 });
        // el counts from 0: 2 gives the third element, 7.
        Assert.Equal(7, Value(p, 2, typeof(int)));
        // el -1 asked as a scalar int gives the first element, 5.
        Assert.Equal(5, Value(p, -1, typeof(int)));
        Assert.Equal(6.0, Value(p, 1, typeof(double)));
        Assert.Equal((byte)6, Value(p, 1, typeof(byte)));
        // The scalar 3 becomes the enum value 3, Wednesday.
        Assert.Equal(DayOfWeek.Wednesday, Value(Pock(3), 0, typeof(DayOfWeek)));
        // booleans: one bit each, the first element in the high bit
        Assert.Equal(new[] { true, false, true }, Value(1, new[] { 3 }, new byte[] { 0xA0 }, -1, typeof(bool[])));
        // Eltype 2 uses one byte per element. Element 1 is 0xFE, which read as signed is -2.
        Assert.Equal((sbyte)-2, Value(2, new[] { 2 }, new byte[] { 1, 0xFE }, 1, typeof(sbyte)));
    }

    [Fact]
    public void CharactersAreStringsUnlessAnArrayIsAsked()
    {
        Assert.Equal("abc", Value(Pock("abc"), -1, typeof(object)));
        Assert.Equal("abc", Value(Pock("abc"), -1, typeof(string)));
        Assert.Equal(new[] { 'a', 'b', 'c' }, Value(Pock("abc"), -1, typeof(char[])));
        // Asking for System.Array gives a char array, not a string.
        Assert.Equal(new[] { 'a', 'b' }, Module1.APLCHARToObject(sd, Pock("ab"), -1, typeof(Array)));
        // Eltype 0 uses one byte per character, so 0xE9 gives é.
        Assert.Equal("A\u00e9", Value(0, new[] { 2 }, new byte[] { 65, 0xE9 }, -1, typeof(string)));
        Assert.Equal('b', Value(7, new[] { 2 }, new byte[] { 97, 98 }, 1, typeof(char)));
        // Eltype 9 uses four little-endian bytes per character. 00 F6 01 00 is U+1F600, which
        // comes back as a surrogate pair in the string.
        Assert.Equal("x\U0001F600", Value(9, new[] { 2 }, new byte[] { 120, 0, 0, 0, 0x00, 0xF6, 0x01, 0 }, -1, typeof(string)));
    }

    [Fact]
    public void DecimalFloatsConvertBothWays()
    {
        Assert.Equal(1.1, Value(Pock(new Dec128(1.1)), -1, typeof(double)));
        Assert.Equal(0.1f, Value(Pock(new Dec128(0.1)), -1, typeof(float)));
        Assert.Equal(12.345m, Value(Pock(12.345m), -1, typeof(decimal)));
        Assert.Equal(new Dec128(12.345m), Value(Pock(12.345m), -1, typeof(object)));
        Assert.Equal(new Dec128(-2.5), Value(Pock(-2.5), -1, typeof(Dec128)));
        // An integer vector asked as Dec128[] converts each item.
        Assert.Equal(new[] { new Dec128(4.0) }, Value(Pock(new[] { 4 }), -1, typeof(Dec128[])));
        Assert.Equal(double.NegativeInfinity, Value(Pock(new Dec128(double.NegativeInfinity)), -1, typeof(double)));
        Assert.True(double.IsNaN((double)Value(Pock(new Dec128(double.NaN)), -1, typeof(double))));
        Assert.Equal(0.3333333333333333m, Value(Pock(new Dec128(1.0 / 3)), -1, typeof(decimal)));
        // 34 nines after the point round to what Decimal holds
        Assert.Equal(1m, Module1.DecfToDecimal(new apldecf128 { hi = 0x2ffded09bead87c0, lo = 0x378d8e63ffffffff }));
        // 1e300 lies far beyond decimal's range of about 7.9e28.
        Assert.Throws<OverflowException>(() => Value(Pock(new Dec128(1e300)), -1, typeof(decimal)));
    }

    [Fact]
    public void OnlySimpleAndNestedPocketsConvert()
    {
        // These give null instead of throwing. ToTelsalin.Call relies on that null to fall back to
        // PockToObject.
        Assert.Null(Value(Pock(new object()), -1, typeof(object)));
        Assert.Null(Value(Pock(1.5), -1, typeof(string)));
    }
}
