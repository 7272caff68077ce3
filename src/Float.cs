namespace TormeNia.Main
{
  //A Float class wrapping a nullable float, in the manner of Integer.
  public class Float
  {
    private float? myValue;

    public Float(float? value)
    {
      myValue = value;
    }

    public static implicit operator Float(float value) => new Float(value);

    public static implicit operator Float(float? value) => value == null ? null : new Float(value.Value);

    public static implicit operator float(Float value) => value.myValue.Value;

    public override string ToString() => myValue.ToString();
  }
}
