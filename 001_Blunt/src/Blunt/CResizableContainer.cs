/*
 * Wraps an array that only grows; getData returns the backing array itself, which a later
 * ensureSize replaces with a larger copy.
 */
using System;

namespace Blunt
{
  // A growable array; the backing array is always exactly size() long.
  public class CResizableContainer<T>
  {
    T[] data = new T[0];

    public T this[long index]
    {
      get { return data[index]; }
      set { data[index] = value; }
    }

    public long size()
    {
      return data.Length;
    }

    public T[] getData()
    {
      return data;
    }

    public void ensureSize(long newSize)
    {
      // Never shrinks: asking for 5 when 8 are held keeps all 8.
      if (newSize > data.Length)
        Array.Resize(ref data, (int)newSize);
    }

    public void clearRange(int start, int count)
    {
      Array.Clear(data, start, count);
    }
  }
}
