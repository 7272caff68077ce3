namespace TormeNia.Main
{
  //A Long class wrapping a nullable long, in the manner of Integer.
  public class Long
  {
    private long? myValue;

    public Long(long? value)
    {
      myValue = value;
    }

    //constructor: takes a Long, a long, an int or null
    public Long(object value)
    {
      if (value is Long)
        myValue = ((Long)value).myValue;
      else if (value is int)
        myValue = (int)value;
      else
        myValue = (long?)value;
    }

    public static implicit operator Long(long value) => new Long(value);

    public static implicit operator Long(long? value) => value == null ? null : new Long(value.Value);

    public static implicit operator long(Long value) => value.myValue.Value;

    public static implicit operator long?(Long value) => value?.myValue;

    public override string ToString() => myValue.ToString();
  }
}
