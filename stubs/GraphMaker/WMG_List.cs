// Stand-in for Graph Maker's WMG_List<T>: the list a graph draws from (points, slice values).
using System.Collections.Generic;

public class WMG_List<T>
{
    readonly List<T> m_items = new List<T>();

    public int Count
    {
        get { return m_items.Count; }
    }

    public T this[int index]
    {
        get { return m_items[index]; }
        set { m_items[index] = value; }
    }

    public void Add(T item)
    {
        m_items.Add(item);
    }

    public void Clear()
    {
        m_items.Clear();
    }
}
