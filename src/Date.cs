using System;
using System.Globalization;

namespace TormeNia.Main
{
  //A java.util.Date port wrapping a nullable local DateTime, in the manner of Integer: a null
  // reference compares equal to a Date holding a null value.
  public class Date
  {
    private DateTime? myValue;

    public Date(DateTime? value)
    {
      myValue = value;
    }

    //constructor: takes a Date, a DateTime or null (the values kept in a MyVector)
    public Date(object value)
    {
      if (value is Date)
        myValue = ((Date)value).myValue;
      else
        myValue = (DateTime?)value;
    }

    public DateTime Value => myValue.Value;

    public string ToString(string format) => myValue.Value.ToString(format, CultureInfo.InvariantCulture);

    public int compareTo(Date other) => myValue.Value.CompareTo(other.myValue.Value);

    public bool equals(Date other) => (object)other != null && myValue == other.myValue;

    //Java milliseconds since 1970-01-01 UTC
    public long getTime() => new DateTimeOffset(myValue.Value).ToUnixTimeMilliseconds();

    public static bool operator ==(Date d1, Date d2)
    {
      if (object.ReferenceEquals(d1, d2))
        return true;
      if ((object)d1 == null)
        return !d2.myValue.HasValue;
      if ((object)d2 == null)
        return !d1.myValue.HasValue;
      return d1.myValue == d2.myValue;
    }

    public static bool operator !=(Date d1, Date d2) => !(d1 == d2);

    public static implicit operator Date(DateTime value) => new Date(value);

    public static implicit operator Date(DateTime? value) => value == null ? null : new Date(value.Value);

    public static implicit operator DateTime?(Date value) => value?.myValue;

    public static explicit operator DateTime(Date value) => value.myValue.Value;

    public override bool Equals(object obj) => obj is Date && equals((Date)obj);

    public override int GetHashCode() => myValue.GetHashCode();
  }
}
