/*
 * Converts values held in interpreter pockets into .NET values, and supplies C-style string,
 * memory and file helpers. A pocket keeps a flags word at byte 8: bits 4–7 give the rank and bits
 * 8–11 the element type. One Int32 extent per axis follows, then the data, so the scalar paths
 * here find element el at 12 + rank*4 + el*stride. PockToSimpleValueType checks the pocket kind,
 * follows a nested pointer when needed, and picks a converter by element type and target index.
 * The remaining helpers either forward to native routines or reimplement them over raw byte and
 * UInt32 pointers.
 */
using System;
using Telsalin;
using System.IO;

internal partial class Module1
{
/// <summary>
/// Array targets get a new array from CreateSimpleArray, filled by APLDOUBFillArrayDec128; any
/// other target reads one double. A negative el is clamped to 0, so a scalar reads its only
/// element. Doubles are 8 bytes apart: in a rank-2 pocket the data starts at 12 + 2*4 = 20, so el 3
/// is read from byte 20 + 3*8 = 44.
/// </summary>
internal static unsafe Object APLDOUBToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object result;
    if (t.IsArray)
    {
        Array obj;
        result = obj = CreateSimpleArray(p, t);
        APLDOUBFillArrayDec128(sdyalog, p, t, obj);
    }
    else
    {
        result = new Dec128(*(Double*)((byte*)p + 12 + (*(Int32*)((byte*)p + 8) >> 4 & 15) * 4 + (el <= 0 ? 0 : el) * 8));
    }
    return result;
}
/// <summary>
/// Same layout walk as APLDOUBToDec128, but each apldecf128 takes 16 bytes, so el 3 of a rank-1
/// pocket sits at 12 + 4 + 3*16 = 64.
/// </summary>
internal static unsafe Object APLDECFToDec128(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object result;
    if (t.IsArray)
    {
        Array obj;
        result = obj = CreateSimpleArray(p, t);
        APLDECFFillArrayDec128(sdyalog, p, t, obj);
    }
    else
    {
        result = new Dec128(*(apldecf128*)((byte*)p + 12 + (*(Int32*)((byte*)p + 8) >> 4 & 15) * 4 + (el <= 0 ? 0 : el) * 16));
    }
    return result;
}
/// <summary>
/// Decimal counterpart of APLDECFToDec128: the scalar goes through DecfToDecimal and array targets
/// through APLDECFFillArrayDecimal.
/// </summary>
internal static unsafe Object APLDECFToDecimal(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object result;
    if (t.IsArray)
    {
        Array obj;
        result = obj = CreateSimpleArray(p, t);
        APLDECFFillArrayDecimal(sdyalog, p, t, obj);
    }
    else
    {
        result = DecfToDecimal(*(apldecf128*)((byte*)p + 12 + (*(Int32*)((byte*)p + 8) >> 4 & 15) * 4 + (el <= 0 ? 0 : el) * 16));
    }
    return result;
}
/// <summary>
/// The Single version here and the Double version below differ from APLDECFToDecimal only in the
/// scalar conversion and fill routine they call.
/// </summary>
internal static unsafe Object APLDECFToSingle(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object result;
    if (t.IsArray)
    {
        Array obj;
        result = obj = CreateSimpleArray(p, t);
        APLDECFFillArraySingle(sdyalog, p, t, obj);
    }
    else
    {
        result = DecfToSingle(*(apldecf128*)((byte*)p + 12 + (*(Int32*)((byte*)p + 8) >> 4 & 15) * 4 + (el <= 0 ? 0 : el) * 16));
    }
    return result;
}
internal static unsafe Object APLDECFToDouble(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object result;
    if (t.IsArray)
    {
        Array obj;
        result = obj = CreateSimpleArray(p, t);
        APLDECFFillArrayDouble(sdyalog, p, t, obj);
    }
    else
    {
        result = DecfToDouble(*(apldecf128*)((byte*)p + 12 + (*(Int32*)((byte*)p + 8) >> 4 & 15) * 4 + (el <= 0 ? 0 : el) * 16));
    }
    return result;
}
/// <summary>
/// Enum targets reuse the Int32 conversion and then box the number as t with Enum.ToObject; a null
/// from the Int32 step is passed on unchanged.
/// </summary>
internal static unsafe Object APLBOOLToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object obj = APLBOOLToInt32(sdyalog, p, el, t);
    if (obj != null)
        obj = Enum.ToObject(t, obj);
    return obj;
}
internal static unsafe Object APLSINTToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object obj = APLSINTToInt32(sdyalog, p, el, t);
    if (obj != null)
        obj = Enum.ToObject(t, obj);
    return obj;
}
internal static unsafe Object APLINTGToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object obj = APLINTGToInt32(sdyalog, p, el, t);
    if (obj != null)
        obj = Enum.ToObject(t, obj);
    return obj;
}
/// <summary>
/// Long values also go through the Int32 conversion, so the enum gets whatever APLLONGToInt32
/// produces.
/// </summary>
internal static unsafe Object APLLONGToEnum(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Object obj = APLLONGToInt32(sdyalog, p, el, t);
    if (obj != null)
        obj = Enum.ToObject(t, obj);
    return obj;
}
/// <summary>
/// el and t are ignored; the whole pocket is converted by PockToObject, the same call
/// PockToSimpleValueType makes for element type 12 with t_index 11.
/// </summary>
internal static unsafe Object APLDECFToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    return PockToObject(sdyalog, p);
}
/// <summary>
/// Turns a character pocket into a Char, a String or a Char array. Element type 0 holds one byte
/// per character, translated by AV.ToUnicode. Type 7 holds one raw byte, type 8 a UInt16, and type
/// 9 an Int32 that the Char cast narrows.
/// </summary>
internal static unsafe Object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    Int32 flags = *(Int32*)((byte*)p + 8);
    Int32 rank = flags >> 4 & 15;
    Int32 eltype = flags >> 8 & 15;
    byte* data = (byte*)p + 12 + rank * 4;
    // A scalar of one of these four character types becomes one boxed Char; other element types
    // fall through to the string or array paths.
    if (rank == 0)
    {
        switch (eltype)
        {
        case 0:
            return (Char)TelsalinNet.AV.ToUnicode(*data);
        case 7:
            return (Char)(*data);
        case 8:
            return (Char)(*(UInt16*)data);
        case 9:
            return (Char)(*(Int32*)data);
        }
    }
    // Scalars and vectors become a String unless Type_IsSystemArray reports t as an array type, in
    // which case a Char array is built below.
    if (rank <= 1 && !TelsalinNet.Utils.Type_IsSystemArray(t))
        return PockToString(p);

    // l is taken from Bound as the element count; shape copies the per-axis extents stored after
    // the flags word.
    UInt32 l = Bound(p);
    Int32[] shape = new Int32[rank];
    Int32[] index = new Int32[rank];
    for (int r = 0; r < rank; r++)
    {
        shape[r] = *(Int32*)((byte*)p + 12 + r * 4);
        index[r] = 0;
    }
    Array obj = Array.CreateInstance(typeof(Char), shape);
    // Only character element types are copied; for any other type the array keeps its default '\0'
    // entries.
    if (eltype == 0 || (eltype >= 7 && eltype <= 9))
    {
        for (UInt32 i = 0; i < l; i++)
        {
            Char ch;
            switch (eltype)
            {
            case 0:
                ch = (Char)TelsalinNet.AV.ToUnicode(data[i]);
                break;
            case 7:
                ch = (Char)data[i];
                break;
            case 8:
                ch = (Char)((UInt16*)data)[i];
                break;
            default:
                ch = (Char)((Int32*)data)[i];
                break;
            }
            obj.SetValue(ch, index);
            // The index advances like an odometer in row-major order, with the last axis fastest.
            // For shape 2x3, after (0,2) the last axis becomes 3, which equals its extent, so it
            // resets to 0 and axis 0 carries to give (1,0). Skipping the step after the last
            // element keeps the carry from reaching index[-1].
            if (i < l - 1)
            {
                index[rank - 1] = index[rank - 1] + 1;
                for (int k = rank - 1; k >= 0; k--)
                {
                    if (index[k] >= shape[k])
                    {
                        index[k - 1] = index[k - 1] + 1;
                        index[k] = 0;
                    }
                }
            }
        }
    }
    return obj;
}
/// <summary>
/// The narrow and the 8-, 16- and 32-bit character pockets all share APLCHARToObject, which reads
/// the element type from the pocket itself.
/// </summary>
internal static unsafe Object APLNCHARToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    return APLCHARToObject(sdyalog, p, el, t);
}
internal static unsafe Object APLWCHAR8ToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    return APLCHARToObject(sdyalog, p, el, t);
}
internal static unsafe Object APLWCHAR16ToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    return APLCHARToObject(sdyalog, p, el, t);
}
internal static unsafe Object APLWCHAR32ToObject(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t)
{
    return APLCHARToObject(sdyalog, p, el, t);
}
/// <summary>
/// Converts one element of a pocket, or the whole value when el is negative, into the target chosen
/// by t_index. It returns null when the kind, or the element-type and target pair, is not handled.
/// </summary>
internal static unsafe Object PockToSimpleValueType(sTelsalinInterfaces* sdyalog, Pocket * p, Int32 el, System.Type t, Int32 t_index)
{
    Object result = null;
    UInt32 flags = (UInt32)(*(Int32*)((byte*)p + 8));
    UInt32 kind = flags & 15;
    // Only kinds 7 and 15 in the low four bits are converted; anything else yields null.
    if (kind != 15 && kind != 7)
        return result;
    // Element type 6 with el >= 0 marks an array of pointers. Slot el, read as a 32-bit value just
    // after the shape, becomes the pocket to convert. el is then set to -1 so the callees read
    // that pocket from its start or as a whole.
    if ((flags & 0xF00) == 0x600 && el >= 0)
    {
        p = (Pocket*)*(UInt32*)((byte*)p + 12 + ((Int32)(flags >> 4 & 15) + el) * 4);
        el = -1;
    }
    // The element type is read again from p, which may now be the nested pocket. Going by the
    // converters called, t_index 0 is Char, 1 SByte, 2 Byte, 3 Boolean, 4 Int16, 5 UInt16, 6
    // Int32, 7 UInt32, 8 Single, 9 Double, 10 String, 11 Object, 12 Enum, 13 Decimal and 14
    // Dec128. Pairs missing from the inner switches leave result null.
    switch (*(Int32*)((byte*)p + 8) >> 8 & 15)
    {
    case 0:
        switch (t_index)
        {
        case 0:
            result = APLNCHARToChar(sdyalog, p, el, t);
            break;
        case 10:
            result = APLNCHARToString(sdyalog, p, el, t);
            break;
        case 11:
            result = APLCHARToObject(sdyalog, p, el, t);
            break;
        }
        break;
    case 1:
        switch (t_index)
        {
        case 3:
            result = APLBOOLToBoolean(sdyalog, p, el, t);
            break;
        case 4:
            result = APLBOOLToInt16(sdyalog, p, el, t);
            break;
        case 5:
            result = APLBOOLToUInt16(sdyalog, p, el, t);
            break;
        case 6:
            result = APLBOOLToInt32(sdyalog, p, el, t);
            break;
        case 7:
            result = APLBOOLToUInt32(sdyalog, p, el, t);
            break;
        case 8:
            result = APLBOOLToSingle(sdyalog, p, el, t);
            break;
        case 9:
            result = APLBOOLToDouble(sdyalog, p, el, t);
            break;
        case 11:
            result = APLBOOLToObject(sdyalog, p, el, t);
            break;
        case 12:
            result = APLBOOLToEnum(sdyalog, p, el, t);
            break;
        }
        break;
    case 2:
        switch (t_index)
        {
        case 1:
            result = APLSINTToSByte(sdyalog, p, el, t);
            break;
        case 2:
            result = APLSINTToByte(sdyalog, p, el, t);
            break;
        case 3:
            result = APLSINTToBoolean(sdyalog, p, el, t);
            break;
        case 4:
            result = APLSINTToInt16(sdyalog, p, el, t);
            break;
        case 5:
            result = APLSINTToUInt16(sdyalog, p, el, t);
            break;
        case 6:
            result = APLSINTToInt32(sdyalog, p, el, t);
            break;
        case 7:
            result = APLSINTToUInt32(sdyalog, p, el, t);
            break;
        case 8:
            result = APLSINTToSingle(sdyalog, p, el, t);
            break;
        case 9:
            result = APLSINTToDouble(sdyalog, p, el, t);
            break;
        case 11:
            result = APLSINTToObject(sdyalog, p, el, t);
            break;
        case 12:
            result = APLSINTToEnum(sdyalog, p, el, t);
            break;
        case 13:
            result = APLSINTToDecimal(sdyalog, p, el, t);
            break;
        case 14:
            result = APLSINTToDec128(sdyalog, p, el, t);
            break;
        }
        break;
    case 3:
        switch (t_index)
        {
        case 2:
            result = APLINTGToByte(sdyalog, p, el, t);
            break;
        case 3:
            result = APLINTGToBoolean(sdyalog, p, el, t);
            break;
        case 4:
            result = APLINTGToInt16(sdyalog, p, el, t);
            break;
        case 5:
            result = APLINTGToUInt16(sdyalog, p, el, t);
            break;
        case 6:
            result = APLINTGToInt32(sdyalog, p, el, t);
            break;
        case 7:
            result = APLINTGToUInt32(sdyalog, p, el, t);
            break;
        case 8:
            result = APLINTGToSingle(sdyalog, p, el, t);
            break;
        case 9:
            result = APLINTGToDouble(sdyalog, p, el, t);
            break;
        case 11:
            result = APLINTGToObject(sdyalog, p, el, t);
            break;
        case 12:
            result = APLINTGToEnum(sdyalog, p, el, t);
            break;
        case 13:
            result = APLINTGToDecimal(sdyalog, p, el, t);
            break;
        case 14:
            result = APLINTGToDec128(sdyalog, p, el, t);
            break;
        }
        break;
    // Type 4 has no SByte, Byte, Int16 or UInt16 branch, so t_index 1, 2, 4 and 5 yield null.
    case 4:
        switch (t_index)
        {
        case 3:
            result = APLLONGToBoolean(sdyalog, p, el, t);
            break;
        case 6:
            result = APLLONGToInt32(sdyalog, p, el, t);
            break;
        case 7:
            result = APLLONGToUInt32(sdyalog, p, el, t);
            break;
        case 8:
            result = APLLONGToSingle(sdyalog, p, el, t);
            break;
        case 9:
            result = APLLONGToDouble(sdyalog, p, el, t);
            break;
        case 11:
            result = APLLONGToObject(sdyalog, p, el, t);
            break;
        case 12:
            result = APLLONGToEnum(sdyalog, p, el, t);
            break;
        case 13:
            result = APLLONGToDecimal(sdyalog, p, el, t);
            break;
        case 14:
            result = APLLONGToDec128(sdyalog, p, el, t);
            break;
        }
        break;
    // Type 5 offers only Single, Double, Object, Decimal and Dec128 targets; integer, Boolean and
    // Enum requests yield null.
    case 5:
        switch (t_index)
        {
        case 8:
            result = APLDOUBToSingle(sdyalog, p, el, t);
            break;
        case 9:
            result = APLDOUBToDouble(sdyalog, p, el, t);
            break;
        case 11:
            result = APLDOUBToObject(sdyalog, p, el, t);
            break;
        case 13:
            result = APLDOUBToDecimal(sdyalog, p, el, t);
            break;
        case 14:
            result = APLDOUBToDec128(sdyalog, p, el, t);
            break;
        }
        break;
    // Reached when el was negative or the dereferenced slot is itself a pointer pocket; String and
    // Object targets both go to APLPNTRToObject.
    case 6:
        switch (t_index)
        {
        case 10:
            result = APLPNTRToObject(sdyalog, p, el, t);
            break;
        case 11:
            result = APLPNTRToObject(sdyalog, p, el, t);
            break;
        }
        break;
    case 7:
        switch (t_index)
        {
        case 0:
            result = APLWCHAR8ToChar(sdyalog, p, el, t);
            break;
        case 10:
            result = APLWCHAR8ToString(sdyalog, p, el, t);
            break;
        case 11:
            result = APLCHARToObject(sdyalog, p, el, t);
            break;
        }
        break;
    case 8:
        switch (t_index)
        {
        case 0:
            result = APLWCHAR16ToChar(sdyalog, p, el, t);
            break;
        case 10:
            result = APLWCHAR16ToString(sdyalog, p, el, t);
            break;
        case 11:
            result = APLCHARToObject(sdyalog, p, el, t);
            break;
        }
        break;
    case 9:
        switch (t_index)
        {
        case 0:
            result = APLWCHAR32ToChar(sdyalog, p, el, t);
            break;
        case 10:
            result = APLWCHAR32ToString(sdyalog, p, el, t);
            break;
        case 11:
            result = APLCHARToObject(sdyalog, p, el, t);
            break;
        }
        break;
    // With t_index 11, type 12 calls PockToObject directly, matching APLDECFToObject.
    case 12:
        switch (t_index)
        {
        case 8:
            result = APLDECFToSingle(sdyalog, p, el, t);
            break;
        case 9:
            result = APLDECFToDouble(sdyalog, p, el, t);
            break;
        case 11:
            result = PockToObject(sdyalog, p);
            break;
        case 13:
            result = APLDECFToDecimal(sdyalog, p, el, t);
            break;
        case 14:
            result = APLDECFToDec128(sdyalog, p, el, t);
            break;
        }
        break;
    }
    return result;
}

    /// <summary>
    /// Reads a file that starts with a UTF-8 or UTF-16 little-endian byte order mark and returns
    /// its decoded characters. It returns null for any other start, for a file shorter than two
    /// bytes, or on any exception. The stream is closed in finally either way.
    /// </summary>
    internal static char[] __ReadUnicodeFile(string file, int bytes_to_read)
    {
	Stream input_stream = null;
	byte[] unicode_bytes;
	byte[] buffer;
	int file_length;
	char[] str_buffer = null;

	try
	{
	    input_stream = File.Open( file, FileMode.Open, FileAccess.Read);
	    if ( input_stream != null )
	    {
		unicode_bytes = new byte[2];
		file_length = (int) input_stream.Length;
		if ( file_length >= 2 )
		{
		    input_stream.Read(unicode_bytes, 0, 2);
		}
		
		// EF BB starts the UTF-8 mark. Its third byte is consumed without being checked, and the
		// three mark bytes are taken off the length, so a 10-byte file leaves 7 bytes to decode
		// when bytes_to_read is -1.
		if (unicode_bytes[0] == 0xef  &&  unicode_bytes[1] == 0xbb )
		{
		    System.Text.UTF8Encoding utf8;
		    int nchars;
	    
		    unicode_bytes = new byte[1];
		    input_stream.Read( unicode_bytes, 0, 1 );
		    file_length -= 3;
		    
		    // -1 means everything after the mark; any other value is used as the byte count as
		    // given.
		    if (bytes_to_read == -1)
			bytes_to_read = file_length;
	    
		    buffer = new byte[bytes_to_read];
		    input_stream.Read(buffer, 0, bytes_to_read);
		    utf8 = new System.Text.UTF8Encoding( );

		    // The character count is found first so the output array is sized exactly to the
		    // decoded text.
		    nchars = utf8.GetCharCount( buffer, 0, bytes_to_read );
		    str_buffer = new char[nchars];
		    utf8.GetChars( buffer, 0, bytes_to_read, str_buffer, 0 );

		}
		else if (unicode_bytes[0] == 0xff  &&  unicode_bytes[1] == 0xfe )
		{
		    System.Text.UnicodeEncoding unicode;
		    int nchars;

		    // FF FE is the UTF-16 little-endian mark, the byte order UnicodeEncoding's default
		    // constructor decodes; the two mark bytes are dropped from the length.
		    file_length -= 2;

		    if (bytes_to_read == -1)
			bytes_to_read = file_length;
	    
		    buffer = new byte[bytes_to_read];
		    input_stream.Read(buffer, 0, bytes_to_read);
		    unicode = new System.Text.UnicodeEncoding( );

		    nchars = unicode.GetCharCount( buffer, 0, bytes_to_read);
		    str_buffer = new char[nchars];
		    unicode.GetChars(buffer, 0, bytes_to_read, str_buffer, 0);
		}
	    }
	}
	catch(Exception) 
	{
	}
	finally
	{
	    if ( input_stream != null )
		input_stream.Close( );
	}

	return str_buffer;
    }

	/// <summary>
	/// Forwards straight to NativeStrpbrk; the helpers below that have their own loops are the only
	/// ones with logic here.
	/// </summary>
	internal static unsafe byte* strpbrk(byte* _Str, byte* _Control) {
		return NativeStrpbrk(_Str, _Control);
	}

	internal static unsafe byte* strstr(byte* _Str, byte* _SubStr) {
		return NativeStrstr(_Str, _SubStr);
	}

	/// <summary>
	/// Passes every argument unchanged to FormatMessageA.
	/// </summary>
	internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, byte* lpBuffer, uint nSize, byte** Arguments) {
		return FormatMessageA(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
	}

	/// <summary>
	/// Writes c into count bytes, moving from dest + count - 1 back to dest, and returns dest; a
	/// count of 0 writes nothing.
	/// </summary>
	internal static unsafe void* amemset(byte* dest, byte c, uint count) {
		byte *start = dest + count;
		if (count != 0)
		{
			do
			{
				--count;
				*--start = c;
			}
			while (count != 0);
		}
		return dest;
	}

	/// <summary>
	/// Counts bytes before the first zero byte, so an empty string gives 0; the pre-increment in
	/// the test means the terminator itself is never counted.
	/// </summary>
	internal static unsafe uint astrlen(byte* cp) {
		uint length = 0;
		if (*cp != 0)
        {
            do
            {
                length++;
            }
            while (*++cp != 0);
        }
		return length;
	}

	/// <summary>
	/// Same count over 32-bit units, stopping at the first zero UInt32.
	/// </summary>
	internal static unsafe uint g32strlen(uint* cp) {
		uint length = 0;
		if (*cp != 0)
        {
            do
            {
                length++;
            }
            while (*++cp != 0);
        }
		return length;
	}

	/// <summary>
	/// UInt32 form of amemset: count is in elements, not bytes.
	/// </summary>
	internal static unsafe void* u32memset(uint* dest, uint c, uint count) {
		uint *start = dest + count;
		if (count != 0)
		{
			do
			{
				--count;
				*--start = c;
			}
			while (count != 0);
		}
		return dest;
	}

	/// <summary>
	/// Gets the same result as astrlen by pointer difference: for "abc", cp stops on the terminator
	/// three bytes on.
	/// </summary>
	internal static unsafe uint gstrlen(byte* cp) {
		byte* start = cp;
		if (*cp != 0)
		{
            do
			{
                cp++;
            }
			while (*cp != 0);
		}
		return (uint) (cp - start);
	}

	/// <summary>
	/// These character-class and case helpers forward to the C runtime functions whose names lack
	/// the leading g.
	/// </summary>
	internal static int gisalpha(int c) {
		return isalpha(c);
	}

	internal static int gisdigit(int c) {
		return isdigit(c);
	}

	internal static int gtolower(int c) {
		return tolower(c);
	}

	internal static int gtoupper(int c) {
		return toupper(c);
	}

	/// <summary>
	/// Lowers each byte in place up to the terminator; each byte passes through tolower as an int
	/// and is narrowed back to a byte.
	/// </summary>
	internal static unsafe void gstrtolower(byte* cp) {
		if (*cp != 0)
        {
            do
            {
                int c = *cp;
				*cp = (byte) tolower(c);
                cp++;
            }
            while (*cp != 0);
        }
	}

	internal static unsafe void gstrtoupper(byte* cp) {
		if (*cp != 0)
        {
            do
            {
                int c = *cp;
                *cp = (byte) toupper(c);
                cp++;
            }
            while (*cp != 0);
		}
	}

	/// <summary>
	/// Compares two zero-terminated byte strings ignoring case. The scan stops when either string
	/// ends, or when two bytes still differ after tolower; only 0, 1 or -1 is returned.
	/// </summary>
	internal static unsafe int gstricmp(byte* s0, byte* s1) {
		byte* cp1;
        byte* cp2;
        byte nextByte1;
        byte nextByte2;
        cp1 = s0;
        cp2 = s1;

        for (;;)
        {
            nextByte1 = *cp1++;
            nextByte2 = *cp2++;

            if (nextByte1 == 0 || nextByte2 == 0)
            {
                break;
            }
            if (nextByte1 != nextByte2)
            {
                nextByte1 = (byte) tolower(nextByte1);
                nextByte2 = (byte) tolower(nextByte2);
                if (nextByte1 != nextByte2)
                {
                    break;
                }
            }
        }

        // The strings are equal only when both ended together. Otherwise the stopping bytes
        // decide: "ab" against "abc" stops on 0 and 'c', and 0 < 99 gives -1, while "B" against
        // "a" stops on lowered 'b' and 'a' and gives 1.
        if (nextByte1 == 0 && nextByte2 == 0)
            return 0;
        return nextByte1 >= nextByte2 ? 1 : -1;
	}

	internal static unsafe int gstrnicmp(byte* s0, byte* s1, uint count) {
		return strnicmp(s0, s1, count);
	}

	internal static unsafe int gstrncmp(byte* s1, byte* s2, uint count) {
		return strncmp(s1, s2, count);
	}

	/// <summary>
	/// Compares byte strings as signed bytes and returns 1, 0 or -1. Bytes at or above 0x80 are
	/// negative here, so 0xE9 against 'a' compares -23 with 97 and gives -1.
	/// </summary>
	internal static unsafe int gstrcmp(byte* s1, byte* s2) {
		sbyte c1, c2;
    
		byte *cp2 = s2;
        c1 = (sbyte) s1[0];
        c2 = (sbyte) s2[0];
        // compareDiff lets s1 be read at the same offset as cp2, because s2[compareDiff + k] is
        // s1[k].
        long compareDiff = s1 - s2;
        // The loop runs while the s1 byte is not below the s2 byte. A larger byte returns 1, a
        // shared terminator returns 0, and a smaller byte leaves the loop for -1.
        if (c1 >= c2) {
	        do
		    {
	    	    if (c1 > c2)
				{
			        return +1;
		        }
		        if (c1 == 0)
				{
			        return 0;
			    }
			    ++cp2;
				c1 = (sbyte) s2[compareDiff + (cp2 - s2)];
			    c2 = (sbyte) cp2[0];
		    } while (c1 >= c2);
		}
    	return -1;
	}

	internal static unsafe byte* gstrchr(byte* s1, byte ch) {
		return strchr(s1, ch);
	}

	internal static unsafe void* gmemchr(void* buf, int ch, uint count) {
		return memchr(buf, ch, count);
	}

	/// <summary>
	/// Scans at most count bytes and returns a pointer to the first match, or null when there is
	/// none or count is 0.
	/// </summary>
	internal static unsafe void* amemchr(byte* buf, byte ch, uint count) {
		byte *p = buf;
		while (count != 0) {
			if (*p == ch)
				return (void *) p;
			p++;
			--count;
		}
		return null;
	}

	/// <summary>
	/// Same scan as amemchr.
	/// </summary>
	internal static unsafe void* smemchr(byte* buf, byte ch, uint count) {
		byte *p = buf;
		while (count != 0) {
			if (*p == ch)
				return (void *) p;
			p++;
			--count;
		}
		return null;
	}

	internal static unsafe byte* gstrrchr(byte* s1, byte ch) {
		return strrchr(s1, ch);
	}

	internal static unsafe uint gstrspn(byte* s1, byte* s2) {
		return strspn(s1, s2);
	}

	internal static unsafe uint gstrcspn(byte* s1, byte* s2) {
		return strcspn(s1, s2);
	}

	internal static unsafe byte* gstrpbrk(byte* s1, byte* s2) {
		return NativeStrpbrk(s1, s2);
	}

	internal static unsafe byte* gstrstr(byte* s1, byte* s2) {
		return NativeStrstr(s1, s2);
	}

	/// <summary>
	/// The token from strtok is both returned and written through ptr. strtok keeps its own
	/// position between calls, so a null s1 continues the previous string.
	/// </summary>
	internal static unsafe byte* gstrtok(byte* s1, byte* s2, byte** ptr) {
		byte* tok = strtok(s1, s2);
		*ptr = tok;
		return tok;
	}

	/// <summary>
	/// Forwards to strncat, which appends at most count bytes of s2 to the end of s1 and returns
	/// s1.
	/// </summary>
	internal static unsafe byte* gstrncat(byte* s1, byte* s2, uint count) {
		return strncat(s1, s2, count);
	}
}
