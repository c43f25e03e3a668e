/*
 * Holds a decimal number either as trimmed text or as a decimal value, and converts lazily to the
 * other form when asked, caching the result inside the struct. The string constructor rejects null
 * and blank input. ToDecimal parses the text with invariant culture and sets the flag. ToString
 * formats the stored decimal on its first call. Equality and hashing both go through ToString, and
 * the IConvertible members route through these two forms, throwing InvalidCastException for
 * boolean, char, date and arbitrary-type targets.
 */
using System;
using System.Globalization;
using Sap.Data;

namespace Sap.Data.Hana
{
  public struct HanaDecimal : IConvertible
  {
    #region Data Members

    /// <summary>
    /// Text form of the number; it stays null for decimal-built instances until ToString fills it
    /// in.
    /// </summary>
    private string _stringRepresentation;
    /// <summary>
    /// Meaningful only while _hasDecimalValue is true; the string constructor leaves it at zero.
    /// </summary>
    private decimal _decimalValue;
    private bool _hasDecimalValue;
    #endregion


    #region Public Methods (4)
    /// <summary>
    /// Creates a instance of unnormalized decimal
    /// store it as string
    /// </summary>
    /// <param name="stringRepresentation"></param>
    public HanaDecimal(string stringRepresentation)
    {
      _stringRepresentation = stringRepresentation;
      // The null check must come before Trim, which would otherwise throw NullReferenceException.
      if (_stringRepresentation == null) { throw new ArgumentNullException("stringRepresentation"); }

      _stringRepresentation = _stringRepresentation.Trim();

      // Whitespace-only input such as "   " trims to empty and gets the same exception as null.
      if (_stringRepresentation.Length < 1) { throw new ArgumentNullException("stringRepresentation"); }

      _hasDecimalValue = false;
      _decimalValue = new Decimal(0);
    }

    /// <summary>
    /// Create a unnormalized decimal
    /// store it as decimal
    /// </summary>
    /// <param name="decimalValue"></param>
    public HanaDecimal(decimal decimalValue)
    {

      _hasDecimalValue = true;
      _decimalValue = decimalValue;
      _stringRepresentation = null;
    }

    /// <summary>
    /// Get the stored unnormalized decimal as a standard decimal
    /// </summary>
    /// <returns></returns>
    public decimal ToDecimal()
    {
      if (!_hasDecimalValue)
      {
        // NumberStyles.Any with invariant culture accepts forms such as "1,234.5" or "1E3". A
        // parse failure throws before the flag is set, so the next call parses again.
        _decimalValue = Decimal.Parse(_stringRepresentation,
                                      NumberStyles.Any,
                                      CultureInfo.InvariantCulture);

        _hasDecimalValue = true;
      }

      return _decimalValue;
    }

    /// <summary>
    /// Get the stored unnormalized decimal as a string
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      if (_stringRepresentation == null)
      {
        // Formats with the current culture, unlike the invariant-culture parse in ToDecimal.
        _stringRepresentation = _decimalValue.ToString();
      }

      return _stringRepresentation;
    }
    #endregion
    #region Equality Members

    /// <summary>
    /// Determines whether the specified Object is equal to the current Object.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      // Compares text forms only, so HanaDecimal("1.0") and HanaDecimal(1m) differ because "1.0"
      // is not "1", although both equal 1 as decimals.
      return (obj is HanaDecimal) && (string.Equals(ToString(), obj.ToString()));
    }

    /// <summary>
    /// Returns the hash code for this instance of a structure.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      // Hashes the same string that Equals compares, which keeps equal instances hashing alike.
      return ToString().GetHashCode();
    }
    #endregion

    #region IConvertible Members
    bool IConvertible.ToBoolean(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }
    byte IConvertible.ToByte(IFormatProvider provider)
    {
      // Convert.ToByte(string) accepts integer text only, so "12.5" throws FormatException instead
      // of rounding. The other integer conversions behave the same way.
      return System.Convert.ToByte(ToString());
    }
    char IConvertible.ToChar(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }
    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
      throw new InvalidCastException();
    }
    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
      return ToDecimal();
    }
    double IConvertible.ToDouble(IFormatProvider provider)
    {
      // Uses the stored decimal when present; otherwise it parses the text straight to double
      // without filling the decimal cache.
      return _hasDecimalValue ? System.Convert.ToDouble(_decimalValue)
                              : double.Parse(_stringRepresentation, NumberStyles.Any, CultureInfo.InvariantCulture);
    }
    short IConvertible.ToInt16(IFormatProvider provider)
    {
      return System.Convert.ToInt16(ToString());
    }
    int IConvertible.ToInt32(IFormatProvider provider)
    {
      return System.Convert.ToInt32(ToString());
    }
    long IConvertible.ToInt64(IFormatProvider provider)
    {
      return System.Convert.ToInt64(ToString());
    }
    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
      return System.Convert.ToSByte(ToString());
    }
    float IConvertible.ToSingle(IFormatProvider provider)
    {
      return _hasDecimalValue ? System.Convert.ToSingle(_decimalValue)
                              : float.Parse(_stringRepresentation, NumberStyles.Any, CultureInfo.InvariantCulture);
    }
    string IConvertible.ToString(IFormatProvider provider)
    {
      return ToString();
    }
    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
      throw new InvalidCastException();
    }
    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
      return System.Convert.ToUInt16(ToString());
    }
    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
      return System.Convert.ToUInt32(ToString());
    }
    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
      return System.Convert.ToUInt64(ToString());
    }
    TypeCode IConvertible.GetTypeCode()
    {
      // Reports Object because no built-in TypeCode describes this struct.
      return TypeCode.Object;
    }
    #endregion
  }
}
