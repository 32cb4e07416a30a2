/*
 * Turns interpreter pockets in workspace memory into .NET values. A pocket is read only by raw
 * offsets: a 32-bit flag word at byte 8 (kind in bits 0-3, rank in bits 4-7, element type in bits
 * 8-11), then one 32-bit shape entry per axis from byte 12, then the data. Each APL...To... entry
 * pairs one reader from the elements table with a target type and calls Convert. Convert either
 * reads one element or builds an array with CreateSimpleArray and walks it with Fill, and To
 * converts each value. PockToObject picks the reader and the natural type from the flag word and
 * reaches nested items through PNTR.
 */
using System;
using System.Globalization;
using Telsalin;

internal partial class Module1
{
    /// <summary>
    /// Reads element i of a pocket's data as its natural .NET value: Boolean, Int32 for every
    /// integer type, Double, Char, Dec128, or the object of a nested pocket.
    /// </summary>
    unsafe delegate Object Element(byte* data, UInt32 i);

    /// <summary>
    /// Each reader takes the start of the data and a flat element index, not a byte offset, so it
    /// casts data to its element width before indexing.
    /// </summary>
    static unsafe Object NCHAR(byte* data, UInt32 i) { return TelsalinNet.AV.ToUnicode(data[i]); }
    /// <summary>
    /// Bits are packed most significant first, so i = 10 tests byte 1 with mask 0x80 &gt;&gt; 2 =
    /// 0x20.
    /// </summary>
    static unsafe Object BOOL(byte* data, UInt32 i) { return (data[i >> 3] & 0x80 >> (Int32)(i & 7)) != 0; }
    /// <summary>
    /// The signed byte is sign-extended, so a stored 0xFF reads as -1.
    /// </summary>
    static unsafe Object SINT(byte* data, UInt32 i) { return (Int32)((SByte*)data)[i]; }
    static unsafe Object INTG(byte* data, UInt32 i) { return (Int32)((Int16*)data)[i]; }
    static unsafe Object LONG(byte* data, UInt32 i) { return ((Int32*)data)[i]; }
    static unsafe Object DOUB(byte* data, UInt32 i) { return ((Double*)data)[i]; }
    // A nested slot holds the 32-bit address of its pocket; reading it needs no interpreter table.
    static unsafe Object PNTR(byte* data, UInt32 i) { return PockToObject(null, (Pocket*)((UInt32*)data)[i]); }
    /// <summary>
    /// One byte per character, so the Char code is 0 to 255.
    /// </summary>
    static unsafe Object WCHAR8(byte* data, UInt32 i) { return (Char)data[i]; }
    static unsafe Object WCHAR16(byte* data, UInt32 i) { return (Char)((UInt16*)data)[i]; }
    static unsafe Object WCHAR32(byte* data, UInt32 i) { return (Char)((Int32*)data)[i]; }
    /// <summary>
    /// Each element is a 16-byte apldecf128 that is wrapped in a Dec128.
    /// </summary>
    static unsafe Object DECF(byte* data, UInt32 i) { return new Dec128(((apldecf128*)data)[i]); }

    // Indexed by element type.
    static readonly unsafe Element[] elements = { NCHAR, BOOL, SINT, INTG, LONG, DOUB, PNTR, WCHAR8, WCHAR16, WCHAR32, null, null, DECF };
    /// <summary>
    /// This runs parallel to elements and gives the element type of the array that PockToObject
    /// builds for each element type. The nested type 6 maps to Object, and types 10 and 11 have no
    /// entry.
    /// </summary>
    static readonly System.Type[] naturals = { typeof(Char), typeof(Boolean), typeof(Int32), typeof(Int32), typeof(Int32), typeof(Double), typeof(Object), typeof(Char), typeof(Char), typeof(Char), null, null, typeof(Dec128) };
    // Indexed by the type index that PockToSimpleValueType takes; 12 is any enum.
    static readonly System.Type[] indexed = { typeof(Char), typeof(SByte), typeof(Byte), typeof(Boolean), typeof(Int16), typeof(UInt16), typeof(Int32), typeof(UInt32), typeof(Single), typeof(Double), typeof(String), typeof(Object), null, typeof(Decimal), typeof(Dec128) };

    /// <summary>
    /// The type index of PockToSimpleValueType for t; an array type gives its element type's
    /// index, and any type not listed is 11 (Object).
    /// </summary>
    internal static Int32 TypeIndex(System.Type t)
    {
        // Only the element type counts, so Int32 and Int32[] both give 6. A jagged Int32[][] looks
        // up Int32[], which is not listed, so it gives 11.
        if (t.IsArray)
            t = t.GetElementType();
        // IndexOf compares the type objects themselves, so an unlisted type such as Int64 gives
        // -1.
        Int32 i = Array.IndexOf(indexed, t);
        // The enum test comes first because no enum type is in the list; an enum array therefore
        // gives 12 rather than 11.
        return t.IsEnum ? 12 : i < 0 ? 11 : i;
    }

    /// <summary>
    /// Skips the 12-byte header and one 32-bit shape entry per axis.
    /// </summary>
    static unsafe byte* Data(Pocket* p)
    {
        // For example, a rank-2 pocket has its data at byte 12 + 2 * 4 = 20, and a scalar's data
        // starts at byte 12.
        return (byte*)p + 12 + (*(Int32*)((byte*)p + 8) >> 4 & 15) * 4;
    }

    /// <summary>
    /// Converts one value that a reader returned to the element type e. Null and values already of
    /// type e pass through, so e = Object leaves every value as the reader gave it.
    /// </summary>
    static Object To(Object v, System.Type e)
    {
        if (v == null || e.IsInstanceOfType(v))
            return v;
        // A Dec128 goes only to Decimal, Single or Double, so any other e, Int32 included, still
        // gets a Double back.
        if (v is Dec128 d)
            return e == typeof(Decimal) ? DecfToDecimal(d.value) : e == typeof(Single) ? DecfToSingle(d.value) : (Object)DecfToDouble(d.value);
        // Any other value reaches Dec128 through Double, so true becomes 1. System.Convert is
        // written out because the bare name Convert would find this class's own Convert method.
        if (e == typeof(Dec128))
            return new Dec128(System.Convert.ToDouble(v, CultureInfo.InvariantCulture));
        // ChangeType applies its own rules here. Double 2.5 to Int32 gives 2 (round half to even),
        // SByte -1 to Byte throws OverflowException, and Boolean to Char throws
        // InvalidCastException.
        return System.Convert.ChangeType(v, e, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Fills an array made by CreateSimpleArray with every element of p, in row-major order, as
    /// type e.
    /// </summary>
    static unsafe void Fill(Pocket* p, Array obj, Element read, System.Type e)
    {
        byte* data = Data(p);
        // The same index array is reused for every element, because SetValue reads it immediately.
        Int32[] index = new Int32[obj.Rank];
        // i is the flat position in the pocket's data. The inner loop splits it into one index per
        // axis, with the last axis varying fastest, so the .NET array receives the pocket's
        // row-major order.
        for (UInt32 i = 0; i < obj.Length; i++)
        {
            UInt32 k = i;
            for (int r = obj.Rank - 1; r >= 0; r--)
            {
                // For example, in a 2×3 array with i = 4, the last axis gets 4 % 3 = 1 and k
                // becomes 1; the first axis then gets 1 % 2 = 1, giving [1,1].
                index[r] = (Int32)(k % (UInt32)obj.GetLength(r));
                k /= (UInt32)obj.GetLength(r);
            }
            // Each element is read and converted separately, so a failing conversion throws
            // partway through and leaves obj partly filled.
            obj.SetValue(To(read(data, i), e), index);
        }
    }

    /// <summary>
    /// The shape that APLDOUBToDec128 shows: an array target gets every element, a scalar target
    /// element el (zero or less: the first).
    /// </summary>
    static unsafe Object Convert(Pocket* p, Int32 el, System.Type t, Element read, System.Type e)
    {
        // A scalar target reads one element only: on a vector pocket, el 2 gives its third item
        // converted to e.
        if (!t.IsArray)
            return To(read(Data(p), el <= 0 ? 0u : (UInt32)el), e);
        // An array target ignores el. The new array takes its shape from the pocket and its
        // element type from t, not from e.
        Array obj = CreateSimpleArray(p, t);
        Fill(p, obj, read, e);
        return obj;
    }

    /// <summary>
    /// A whole pocket (el below zero) as its natural value; otherwise element el, or every element
    /// for an array target.
    /// </summary>
    static unsafe Object ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, Int32 el, System.Type t, Element read)
    {
        // With el below zero and a non-array target, the whole pocket is returned, so a vector
        // stays an array. Any other call goes through Convert with e = Object, and To leaves each
        // element as the reader gave it, for example Boolean or Double.
        return el < 0 && !t.IsArray ? PockToObject(sdyalog, p) : Convert(p, el, t, read, typeof(Object));
    }

    /// <summary>
    /// Every entry below shares one signature. The entries built on Convert never use sdyalog; only
    /// the ToObject entries pass it on. For example, APLBOOLToInt32 with t = Int32[] on a 5-bit
    /// vector gives an Int32[5] of 0s and 1s.
    /// </summary>
    internal static unsafe Object APLBOOLToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, BOOL, typeof(Boolean)); }
    internal static unsafe Object APLBOOLToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, BOOL, typeof(Int16)); }
    internal static unsafe Object APLBOOLToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, BOOL, typeof(UInt16)); }
    internal static unsafe Object APLBOOLToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, BOOL, typeof(Int32)); }
    internal static unsafe Object APLBOOLToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, BOOL, typeof(UInt32)); }
    internal static unsafe Object APLBOOLToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, BOOL, typeof(Single)); }
    internal static unsafe Object APLBOOLToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, BOOL, typeof(Double)); }
    internal static unsafe Object APLBOOLToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return ToObject(sdyalog, p, el, t, BOOL); }

    internal static unsafe Object APLSINTToSByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(SByte)); }
    /// <summary>
    /// A SINT element is read as Int32 first, so a -1 element makes ChangeType to Byte throw
    /// OverflowException.
    /// </summary>
    internal static unsafe Object APLSINTToByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Byte)); }
    internal static unsafe Object APLSINTToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Boolean)); }
    internal static unsafe Object APLSINTToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Int16)); }
    internal static unsafe Object APLSINTToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(UInt16)); }
    internal static unsafe Object APLSINTToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Int32)); }
    internal static unsafe Object APLSINTToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(UInt32)); }
    internal static unsafe Object APLSINTToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Single)); }
    internal static unsafe Object APLSINTToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Double)); }
    internal static unsafe Object APLSINTToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return ToObject(sdyalog, p, el, t, SINT); }
    internal static unsafe Object APLSINTToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Decimal)); }
    /// <summary>
    /// The value reaches Dec128 through Double and the shortest round-trip digits. For example, -5
    /// becomes coefficient 5 and exponent 0, with the sign bit set.
    /// </summary>
    internal static unsafe Object APLSINTToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, SINT, typeof(Dec128)); }

    /// <summary>
    /// An Int16 element of 300 or -1 throws OverflowException here.
    /// </summary>
    internal static unsafe Object APLINTGToByte(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Byte)); }
    internal static unsafe Object APLINTGToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Boolean)); }
    internal static unsafe Object APLINTGToInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Int16)); }
    internal static unsafe Object APLINTGToUInt16(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(UInt16)); }
    internal static unsafe Object APLINTGToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Int32)); }
    internal static unsafe Object APLINTGToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(UInt32)); }
    internal static unsafe Object APLINTGToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Single)); }
    internal static unsafe Object APLINTGToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Double)); }
    internal static unsafe Object APLINTGToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return ToObject(sdyalog, p, el, t, INTG); }
    internal static unsafe Object APLINTGToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Decimal)); }
    internal static unsafe Object APLINTGToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, INTG, typeof(Dec128)); }

    internal static unsafe Object APLLONGToBoolean(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, LONG, typeof(Boolean)); }
    internal static unsafe Object APLLONGToInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, LONG, typeof(Int32)); }
    /// <summary>
    /// A negative Int32 element throws OverflowException; its bits are not reinterpreted as
    /// unsigned.
    /// </summary>
    internal static unsafe Object APLLONGToUInt32(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, LONG, typeof(UInt32)); }
    internal static unsafe Object APLLONGToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, LONG, typeof(Single)); }
    internal static unsafe Object APLLONGToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, LONG, typeof(Double)); }
    internal static unsafe Object APLLONGToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return ToObject(sdyalog, p, el, t, LONG); }
    internal static unsafe Object APLLONGToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, LONG, typeof(Decimal)); }
    internal static unsafe Object APLLONGToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, LONG, typeof(Dec128)); }

    internal static unsafe Object APLDOUBToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, DOUB, typeof(Single)); }
    internal static unsafe Object APLDOUBToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, DOUB, typeof(Double)); }
    internal static unsafe Object APLDOUBToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return ToObject(sdyalog, p, el, t, DOUB); }
    /// <summary>
    /// ChangeType to Decimal throws OverflowException for NaN, for the infinities and for
    /// magnitudes beyond Decimal's range.
    /// </summary>
    internal static unsafe Object APLDOUBToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, DOUB, typeof(Decimal)); }

    /// <summary>
    /// A nested pocket: an array target gets each item as its element type, anything else the
    /// natural value.
    /// </summary>
    internal static unsafe Object APLPNTRToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
    {
        // With an array target, PNTR turns each nested item into its natural value and To then
        // converts it to t's element type. Otherwise el is ignored and the whole pocket is
        // returned.
        return t.IsArray ? Convert(p, el, t, PNTR, t.GetElementType()) : PockToObject(sdyalog, p);
    }

    /// <summary>
    /// NCHAR goes through AV.ToUnicode, and To then converts the result to Char. The WCHAR readers
    /// already return Char, which To passes through unchanged.
    /// </summary>
    internal static unsafe Object APLNCHARToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, NCHAR, typeof(Char)); }
    internal static unsafe Object APLWCHAR8ToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, WCHAR8, typeof(Char)); }
    internal static unsafe Object APLWCHAR16ToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, WCHAR16, typeof(Char)); }
    internal static unsafe Object APLWCHAR32ToChar(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return Convert(p, el, t, WCHAR32, typeof(Char)); }
    /// <summary>
    /// The String entries always take the whole pocket, whatever el and t are.
    /// </summary>
    internal static unsafe Object APLNCHARToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return PockToString(p); }
    internal static unsafe Object APLWCHAR8ToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return PockToString(p); }
    internal static unsafe Object APLWCHAR16ToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return PockToString(p); }
    internal static unsafe Object APLWCHAR32ToString(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t) { return PockToString(p); }

    /// <summary>
    /// The FillArray entries fill an array the caller has already made and do not use t. The
    /// array's length must not exceed the pocket's element count, which CreateSimpleArray
    /// guarantees.
    /// </summary>
    internal static unsafe void APLDOUBFillArrayDec128(sTelsalinInterfaces* sdyalog, Pocket * p, System.Type t, Array obj) { Fill(p, obj, DOUB, typeof(Dec128)); }
    internal static unsafe void APLDECFFillArrayDec128(sTelsalinInterfaces* sdyalog, Pocket * p, System.Type t, Array obj) { Fill(p, obj, DECF, typeof(Dec128)); }
    internal static unsafe void APLDECFFillArrayDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, System.Type t, Array obj) { Fill(p, obj, DECF, typeof(Decimal)); }
    internal static unsafe void APLDECFFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket * p, System.Type t, Array obj) { Fill(p, obj, DECF, typeof(Single)); }
    /// <summary>
    /// Single and Double values come from parsing the value's text, as DecfToSingle and
    /// DecfToDouble do.
    /// </summary>
    internal static unsafe void APLDECFFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket * p, System.Type t, Array obj) { Fill(p, obj, DECF, typeof(Double)); }

    internal static Decimal DecfToDecimal(apldecf128 x) { return Dec128.ToDecimal(x); }
    /// <summary>
    /// Parsing the text of ToText leaves the rounding to the parser. For example, coefficient 123,
    /// exponent -2 and negative give "-123E-2", which parses to -1.23. The strings Infinity and NaN
    /// also parse under the invariant culture.
    /// </summary>
    internal static Single DecfToSingle(apldecf128 x) { return Single.Parse(Dec128.ToText(x), CultureInfo.InvariantCulture); }
    internal static Double DecfToDouble(apldecf128 x) { return Double.Parse(Dec128.ToText(x), CultureInfo.InvariantCulture); }

    /// <summary>
    /// An array of t's element type with the pocket's shape; a scalar pocket gives one element.
    /// </summary>
    internal static unsafe Array CreateSimpleArray(Pocket * p, System.Type t)
    {
        Int32 rank = *(Int32*)((byte*)p + 8) >> 4 & 15;
        // A rank-0 pocket still needs one dimension. Shape therefore starts as {1} and the loop
        // below never runs, so a scalar becomes a one-element vector.
        Int32[] shape = new Int32[rank == 0 ? 1 : rank];
        shape[0] = 1;
        for (int r = 0; r < rank; r++)
            shape[r] = *(Int32*)((byte*)p + 12 + r * 4);
        // t must be an array type, and only its element type is used, so Int32[] with a rank-2
        // pocket still gives Int32[,].
        return Array.CreateInstance(t.GetElementType(), shape);
    }

    /// <summary>The number of elements: the product of the shape.</summary>
    internal static unsafe UInt32 Bound(Pocket * p)
    {
        // The product starts at 1, so a scalar counts as one element and any zero-length axis
        // gives 0.
        UInt32 l = 1;
        for (int r = 0; r < (*(Int32*)((byte*)p + 8) >> 4 & 15); r++)
            l *= *(UInt32*)((byte*)p + 12 + r * 4);
        return l;
    }

    /// <summary>
    /// Every character of a character pocket; 4-byte characters above 0xFFFF become surrogate
    /// pairs.
    /// </summary>
    internal static unsafe String PockToString(Pocket * p)
    {
        // The element type is bits 8-11 of the flag word.
        Int32 eltype = *(Int32*)((byte*)p + 8) >> 8 & 15;
        byte* data = Data(p);
        System.Text.StringBuilder s = new System.Text.StringBuilder();
        for (UInt32 i = 0; i < Bound(p); i++)
        {
            // Type 9 holds 32-bit code points, which ConvertFromUtf32 turns into one or two chars;
            // 0x1F600, for example, gives a surrogate pair. It throws ArgumentOutOfRangeException
            // above 0x10FFFF or inside the surrogate range.
            if (eltype == 9)
                s.Append(Char.ConvertFromUtf32(((Int32*)data)[i]));
            else
                s.Append((Char)elements[eltype](data, i));
        }
        return s.ToString();
    }

    /// <summary>
    /// Any pocket as its natural .NET value: a simple scalar as its value, characters as Char or
    /// String, a simple or nested array as an array of its shape, a .NET object pocket as the
    /// object. Any other kind gives null.
    /// </summary>
    internal static unsafe Object PockToObject(sTelsalinInterfaces* sdyalog, Pocket * p)
    {
        // The low four bits give the kind: 1 for a .NET object pocket, 7 for nested and 15 for
        // simple, matching what ObjectToPock writes.
        Int32 flags = *(Int32*)((byte*)p + 8);
        Int32 eltype = flags >> 8 & 15;
        // The data of a .NET object pocket holds the handle that SaveObject gave. The object is
        // read back without freeing that handle.
        if ((flags & 15) == 1)
            return Telsalin.Shared.Module1.GetSavedObject((void*)*(Int32*)Data(p));
        if ((flags & 15) != 15 && (flags & 15) != 7)
            return null;
        // Character types 0, 7, 8 and 9 go to APLCHARToObject before the rank test, so character
        // scalars are handled there as well.
        if (eltype == 0 || eltype >= 7 && eltype <= 9)
            return APLCHARToObject(sdyalog, p, -1, typeof(Object));
        // At rank 0 the result is element 0 exactly as the reader returns it.
        if ((flags >> 4 & 15) == 0)
            return elements[eltype](Data(p), 0);
        // MakeArrayType gives a vector type, but CreateSimpleArray uses only its element type. A
        // 2×3 Boolean pocket therefore becomes Boolean[2,3], and a nested pocket becomes an
        // Object[] whose items are converted recursively through PNTR.
        return Convert(p, -1, naturals[eltype].MakeArrayType(), elements[eltype], naturals[eltype]);
    }
}
