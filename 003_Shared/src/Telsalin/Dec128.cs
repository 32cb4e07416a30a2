using System;
using System.Globalization;
using System.Numerics;

namespace Telsalin
{
    /// <summary>
    /// A decimal float as the interpreter holds it: IEEE 754 decimal128 in binary-integer
    /// encoding (sign in bit 127, then a 14-bit exponent biased by 6176, then the coefficient).
    /// </summary>
    public struct Dec128
    {
        internal apldecf128 value;

        internal Dec128(apldecf128 x)
        {
            value = x;
        }

        /// <summary>The double's shortest round-trip digits; infinities and NaN as they are.</summary>
        public Dec128(double d)
        {
            value = default(apldecf128);
            if (Double.IsNaN(d))
                value.hi = 0x7C00000000000000;
            else if (Double.IsInfinity(d))
                value.hi = 0x7800000000000000;
            else
            {
                // The fewest digits, from 15 up, that parse back to d; trailing zeros dropped.
                string s = null;
                for (int digits = 15; s == null || Double.Parse(s, CultureInfo.InvariantCulture) != d; digits++)
                    s = d.ToString("E" + (digits - 1), CultureInfo.InvariantCulture);
                string[] m = s.Split('E');
                int exponent = Int32.Parse(m[1], CultureInfo.InvariantCulture) - (m[0].Length - m[0].IndexOf('.') - 1);
                value.lo = UInt64.Parse(m[0].Replace(".", "").TrimStart('-'), CultureInfo.InvariantCulture);
                for (; value.lo != 0 && value.lo % 10 == 0; exponent++)
                    value.lo /= 10;
                value.hi = (ulong)(exponent + 6176) << 49;
            }
            if (d < 0 || 1 / d < 0)
                value.hi |= 1ul << 63;
        }

        public Dec128(decimal m)
        {
            int[] b = Decimal.GetBits(m);
            value.lo = (ulong)(uint)b[1] << 32 | (uint)b[0];
            value.hi = (uint)b[2] | (ulong)(6176 - (b[3] >> 16 & 0xFF)) << 49 | (ulong)(uint)b[3] >> 31 << 63;
        }

        /// <summary>
        /// Splits x into its sign, coefficient and exponent; false for infinity (coefficient 0)
        /// and NaN (coefficient 1). A coefficient past 10^34 - 1 is not canonical and reads as 0.
        /// </summary>
        static bool Decode(apldecf128 x, out bool negative, out BigInteger coefficient, out int exponent)
        {
            negative = x.hi >> 63 != 0;
            if ((x.hi >> 61 & 3) == 3)
            {
                exponent = (int)(x.hi >> 47 & 0x3FFF) - 6176;
                coefficient = x.hi >> 58 & 1;
                if ((x.hi >> 59 & 15) == 15)
                    return false;
                coefficient = 0;
                return true;
            }
            exponent = (int)(x.hi >> 49 & 0x3FFF) - 6176;
            coefficient = (new BigInteger(x.hi & 0x1FFFFFFFFFFFF) << 64) + x.lo;
            if (coefficient >= BigInteger.Pow(10, 34))
                coefficient = 0;
            return true;
        }

        /// <summary>The value as text that Double and Single parse to their nearest value.</summary>
        internal static string ToText(apldecf128 x)
        {
            if (!Decode(x, out bool negative, out BigInteger c, out int e))
                return c.IsZero ? (negative ? "-Infinity" : "Infinity") : "NaN";
            return (negative ? "-" : "") + c.ToString(CultureInfo.InvariantCulture) + "E" + e.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds, half to even, to what Decimal holds: 96 bits and at most 28 decimals. Throws
        /// OverflowException for a value too large, an infinity or NaN.
        /// </summary>
        internal static decimal ToDecimal(apldecf128 x)
        {
            if (!Decode(x, out bool negative, out BigInteger c, out int e) || !c.IsZero && e > 28)
                throw new OverflowException("Value was either too large or too small for a Decimal.");
            BigInteger max = BigInteger.One << 96;
            if (e > 0)
                c *= BigInteger.Pow(10, e);
            int scale = e > 0 ? 0 : -e;
            int k = Math.Max(scale - 28, 0);
            while (k < scale && c / BigInteger.Pow(10, k) >= max)
                k++;
            BigInteger q = BigInteger.DivRem(c, BigInteger.Pow(10, k), out BigInteger r);
            int half = (r * 2).CompareTo(BigInteger.Pow(10, k));
            if (half > 0 || half == 0 && !q.IsEven)
                q++;
            if (q >= max)
                throw new OverflowException("Value was either too large or too small for a Decimal.");
            byte[] b = new byte[13];
            q.ToByteArray().CopyTo(b, 0);
            return new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), negative, (byte)(scale - k));
        }
    }
}
