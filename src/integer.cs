namespace TormeNia.Main
{
  //An Integer class wrapping a nullable int. A null reference compares equal
  // to an Integer holding a null value, and two null values compare equal.

  public class Integer
  {
    private int? myValue;

    //constructor:
    public Integer(int? value)
    {
      myValue = value;
    }

    //constructor:
    public Integer(object value)
    {
      // Integer arguments go through the implicit int? conversion, so a null Integer reference
      // becomes a null value here.
      if (value == null)
        myValue = null;
      else if (value is int)
        myValue = (int)value;
      else if (value is long)
        myValue = (int)(long)value;
      else if (value is Integer)
        myValue = (Integer)value;
      else
        myValue = (int?)value;
    }

    //a null reference equals an Integer with a null value
    public static bool operator ==(Integer i1, Integer i2)
    {
      // Identical references, including two null references, are equal before any member is
      // touched.
      if (object.ReferenceEquals(i1, i2))
        return true;

      // The object casts keep these null checks from calling this operator again. A null reference
      // matches only an Integer whose value is null.
      if ((object)i1 == null)
        return !i2.myValue.HasValue;
      if ((object)i2 == null)
        return !i1.myValue.HasValue;

      return i1.myValue == i2.myValue;
    }

    //a null reference equals an Integer with a null value
    public static bool operator !=(Integer i1, Integer i2)
    {
      if (object.ReferenceEquals(i1, i2))
        return false;

      // This mirrors operator == so that != is always its exact negation, null cases included.
      if ((object)i1 == null)
        return i2.myValue.HasValue;
      if ((object)i2 == null)
        return i1.myValue.HasValue;

      return i1.myValue != i2.myValue;
    }

    //An implicit conversion operator for int to Integer
    public static implicit operator Integer(int value) => new Integer(value);

    //An implicit conversion operator for int? to Integer
    public static implicit operator Integer(int? value)
    {
      // A null int? gives a null reference, not an Integer holding null. The == operator treats
      // both the same way.
      if (value == null)
        return null;
      return new Integer(value.Value);
    }

    //An implicit conversion operator for Integer to int, throws
    // an exception if the Integer has a null value or if the Integer itself
    // is null
    public static implicit operator int(Integer value) => value.myValue.Value;

    //An implicit conversion operator for Integer to int?
    public static implicit operator int?(Integer value)
    {
      if (value == null)
        return null;
      return value.myValue;
    }

    //An operator+ for when both operands are Integer
    public static Integer operator +(Integer i1, Integer i2)
    {
      // Both operands must be non-null references. A null value in either one gives a null sum
      // rather than an exception.
      int? v1 = i1.myValue;
      int? v2 = i2.myValue;
      int? sum = null;
      if (v1 != null && v2 != null)
        sum = v1 + v2;
      return new Integer( sum );
    }


    //An operator- for when both operands are Integer
    public static Integer operator -(Integer i1, Integer i2)
    {
      int? v1 = i1.myValue;
      int? v2 = i2.myValue;
      int? diff = null;
      if (v1 != null && v2 != null)
        diff = v1 - v2;
      return new Integer(diff);
    }


    //An operator+ for when left side is Integer, right side is int
    public static int operator +(Integer i1, int i2) => i1.myValue.Value + i2;

    //An operator- for when left side is Integer, right side is int
    public static int operator -(Integer i1, int i2) => i1.myValue.Value - i2;

    //An operator+ for when left side is int, right side is Integer
    public static int operator +(int i1, Integer i2) => i1 + i2.myValue.Value;

    //An operator- for when left side is int, right side is Integer
    public static int operator -(int i1, Integer i2) => i1 - i2.myValue.Value;

    //standard ToString method
    public override string ToString()
    {
      // A null value gives an empty string.
      return this.myValue.ToString();
    }

    //standard equals method
    public override bool Equals(object obj)
    {
      Integer i2 = obj as Integer;
      // Unlike ==, Equals returns false for a null argument even when this value is null.
      if ((object)i2 == null)
        return false;
      return this.myValue == i2.myValue;
    }
  }
}
