// Stand-in for NGUI's BetterList<T>: a growable array whose size and buffer are open to callers.
using System;

public class BetterList<T> {
    public T[] buffer;
    public int size = 0;

    public T this[int i] {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item) {
        if (buffer == null || size == buffer.Length) {
            // Starts at 8 slots and doubles; NGUI's BetterList starts at 32.
            T[] grown = new T[buffer == null ? 8 : buffer.Length * 2];
            if (buffer != null) Array.Copy(buffer, grown, size);
            buffer = grown;
        }
        buffer[size++] = item;
    }

    public bool Remove(T item) {
        if (buffer == null) return false;
        int i = Array.IndexOf(buffer, item, 0, size);
        if (i < 0) return false;
        --size;
        Array.Copy(buffer, i + 1, buffer, i, size - i);
        buffer[size] = default(T);
        return true;
    }

    public void Clear() {
        if (buffer != null) Array.Clear(buffer, 0, size);
        size = 0;
    }
}
