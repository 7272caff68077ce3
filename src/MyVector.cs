/*
 * Gives ArrayList the method names of Java's Vector and Stack so that code written against those
 * names runs unchanged. Most members forward directly to an ArrayList member, while addUnique,
 * clone, pop and ToString add a little logic. push, peek and pop treat the end of the list as the
 * stack top.
 */
using System.Collections;
using System.Text;

namespace TormeNia.Main
{
  //A java.util.Vector (and Stack) port on ArrayList; the Java argument orders are kept.
  public class MyVector : ArrayList
  {
    public MyVector()
    {
    }

    public MyVector(int initialCapacity) : base(initialCapacity)
    {
    }

    //returns this, so calls can be chained
    public MyVector addAgain(object value)
    {
      Add(value);
      return this;
    }

    public void addElement(object value) => Add(value);

    public void addAll(ICollection c) => AddRange(c);

    public void addUnique(object value)
    {
      // Contains compares with Equals in a linear scan, so a value equal to one already held is
      // skipped even if it is a different object.
      if (!Contains(value))
        Add(value);
    }

    public void addAllUnique(MyVector v)
    {
      // Values repeated inside v are added only once, because each addUnique call sees the values
      // added before it.
      for (int i = 0; i < v.Count; i++)
        addUnique(v[i]);
    }

    public object get(int index) => this[index];

    public object elementAt(int index) => this[index];

    public object getVectorElementAt(int index) => this[index];

    public void set(int index, object value) => this[index] = value;

    public void setElementAt(object value, int index) => this[index] = value;

    public void insertElementAt(object value, int index) => Insert(index, value);

    public bool contains(object value) => Contains(value);

    public int indexOf(object value) => IndexOf(value);

    //removes the element equal to the value, never by index
    public void remove(object value) => Remove(value);

    public void removeElement(object value) => Remove(value);

    public void removeObject(object value) => Remove(value);

    public void removeAt(int index) => RemoveAt(index);

    public void removeElementAt(int index) => RemoveAt(index);

    public void removeAllElements() => Clear();

    public MyVector clone()
    {
      // This is a shallow copy that shares element references with the original; presetting the
      // capacity to Count lets AddRange fill it without regrowing.
      MyVector ret = new MyVector(Count);
      ret.AddRange(this);
      return ret;
    }

    public object push(object value)
    {
      Add(value);
      return value;
    }

    /// <summary>
    /// On an empty list this[-1] throws ArgumentOutOfRangeException, and pop does the same.
    /// </summary>
    public object peek() => this[Count - 1];

    public object pop()
    {
      object ret = this[Count - 1];
      RemoveAt(Count - 1);
      return ret;
    }

    public bool empty() => Count == 0;

    //Java's form "[a, b]"; MySync builds cache keys from it
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder("[");
      for (int i = 0; i < Count; i++)
      {
        if (i > 0)
          sb.Append(", ");
        // Null elements print as null, so a list holding 1 and null gives [1, null], and an empty
        // list gives [].
        sb.Append(this[i] == null ? "null" : this[i].ToString());
      }
      return sb.Append("]").ToString();
    }
  }
}
