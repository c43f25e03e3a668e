/*
 * Holds a numeric value either as trimmed text or as a decimal, and fills in the other form only
 * when it is first asked for. Text reaches decimal, double and single through invariant-culture
 * parsing. The integer conversions and equality both go through ToString, so text that parses fine
 * as a decimal can still fail an integer cast or compare unequal.
 */
namespace Sap.Data.Hana
{
    using System;
    using System.Globalization;

    public struct HanaDecimal : IConvertible
    {
        /// <summary>
        /// Null only when the value came from the decimal constructor and ToString has not yet been
        /// called.
        /// </summary>
        private string _stringRepresentation;

        private decimal _decimalValue;
        /// <summary>
        /// Tells whether _decimalValue holds a real value, since 0 is also the unset default.
        /// </summary>
        private bool _hasDecimalValue;

        /// <summary>
        /// Surrounding whitespace is trimmed, so " 1.5 " is stored as "1.5". Null or all-whitespace
        /// input throws ArgumentNullException.
        /// </summary>
        public HanaDecimal(string stringRepresentation)
        {
            _stringRepresentation = stringRepresentation;
            if(_stringRepresentation == null)
            {
                throw new ArgumentNullException("stringRepresentation");
            }
            _stringRepresentation = _stringRepresentation.Trim();
            if(_stringRepresentation.Length < 1)
            {
                throw new ArgumentNullException("stringRepresentation");
            }
            _hasDecimalValue = false;
            _decimalValue = 0;
        }

        public HanaDecimal(Decimal decimalValue)
        {
            _hasDecimalValue = true;
            _decimalValue = decimalValue;
            _stringRepresentation = null;
        }

        /// <summary>
        /// Parses with NumberStyles.Any and the invariant culture, so "1,234.5" gives 1234.5. The
        /// result is cached in this copy of the struct, and text that is not a number throws here.
        /// </summary>
        public Decimal ToDecimal()
        {
            if(!_hasDecimalValue)
            {
                _decimalValue = Decimal.Parse(_stringRepresentation,
                                              NumberStyles.Any,
                                              CultureInfo.InvariantCulture);
                _hasDecimalValue = true;
            }
            return _decimalValue;
        }

        /// <summary>
        /// A decimal-backed value is formatted with the current culture and cached; text-backed
        /// values return the trimmed input unchanged.
        /// </summary>
        public override string ToString()
        {
            if(_stringRepresentation == null)
            {
                _stringRepresentation = _decimalValue.ToString();
            }
            return _stringRepresentation;
        }

        /// <summary>
        /// Compares text, not numbers: "1.0" and "1.00" are unequal, while new HanaDecimal(1.5m)
        /// equals "1.5" only where the current culture prints "1.5".
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is HanaDecimal && string.Equals(this.ToString(), obj.ToString()));
        }

        /// <summary>
        /// Hashes the same string Equals compares, so equal values hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        /// <summary>
        /// Convert parses the string as an integer in the current culture, so "12" works but "12.5"
        /// throws FormatException; the other integer conversions behave the same way.
        /// </summary>
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(ToString());
        }

        char IConvertible.ToChar(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        Decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return ToDecimal();
        }

        /// <summary>
        /// Uses the decimal if one is held; otherwise the text is parsed straight to double without
        /// being cached.
        /// </summary>
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return _hasDecimalValue ? Convert.ToDouble(_decimalValue)
                                    : Double.Parse(_stringRepresentation, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        Int16 IConvertible.ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(ToString());
        }

        Int32 IConvertible.ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(ToString());
        }

        Int64 IConvertible.ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(ToString());
        }

        SByte IConvertible.ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(ToString());
        }

        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return _hasDecimalValue ? Convert.ToSingle(_decimalValue)
                                    : Single.Parse(_stringRepresentation, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        string IConvertible.ToString(IFormatProvider provider)
        {
            return ToString();
        }

        /// <summary>
        /// Throws for every target type, including decimal.
        /// </summary>
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        UInt16 IConvertible.ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(ToString());
        }

        UInt32 IConvertible.ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(ToString());
        }

        UInt64 IConvertible.ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(ToString());
        }

        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.Object;
        }
    }
}
