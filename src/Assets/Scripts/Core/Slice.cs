/*
 * Presents a window of an existing array as a fixed-size IList of reference types, reading and
 * writing through to that array instead of copying it. Positions given to the indexer, IndexOf and
 * Subslice are relative to the window start. The struct Enumerator walks the same window without
 * allocating when the concrete type is iterated. Operations that would change the count throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public struct Slice<T> : IList<T> where T : class
{
    private T[] storage;
    private int start;
    private int length;

    /// <summary>
    /// Neither start nor length is checked against the array here; a bad range only fails later,
    /// when the array is indexed.
    /// </summary>
    public Slice(T[] storage, int start, int length)
    {
        this.storage=storage;
        this.start=start;
        this.length=length;
    }

    public int IndexOf(T item)
    {
        for(int i=0; i<this.length; i++)
        {
            // Matches by reference identity, so a distinct but equal object is not found; the
            // returned index is relative to the window.
            if(ReferenceEquals(this.storage[this.start+i], item))
            {
                return i;
            }
        }
        return -1;
    }

    public void Insert(int index, T item)
    {
        throw new NotSupportedException("Inserting into slices is not supported");
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException("Removing from slices is not supported");
    }

    /// <summary>
    /// Index is only checked by the underlying array, so it is the array's bounds, not Count, that
    /// make an access fail.
    /// </summary>
    public T this[int index]
    {
        get
        {
            return this.storage[this.start+index];
        }
        set
        {
            this.storage[this.start+index]=value;
        }
    }

    /// <summary>
    /// Example: a slice with start 2 and length 5, Subslice(3) gives start 5 and length 2; a start
    /// equal to Count gives an empty slice over the same array.
    /// </summary>
    public Slice<T> Subslice(int start)
    {
        if(start<0 || start>this.Count)
        {
            throw new IndexOutOfRangeException();
        }
        return new Slice<T>(this.storage, this.start+start, this.length-start);
    }

    public void Add(T item)
    {
        throw new NotSupportedException("Adding to slices is not supported");
    }

    public void Clear()
    {
        throw new NotSupportedException("Clearing slices is not supported");
    }

    public bool Contains(T item)
    {
        return this.IndexOf(item)>=0;
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        // Copies exactly Count elements beginning at the window start into the target array.
        Array.Copy(this.storage, this.start, array, arrayIndex, this.length);
    }

    public bool Remove(T item)
    {
        throw new NotSupportedException("Removing from slices is not supported");
    }

    public int Count
    {
        get
        {
            return this.length;
        }
    }
    
    public bool IsReadOnly
    {
        get
        {
            return true;
        }
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
    public Enumerator GetEnumerator()
    {
        return new Enumerator(ref this);
    }

    public struct Enumerator : IEnumerator<T>
    {
        private T[] storage;
        private int pos;
        private int stop;

        public Enumerator(ref Slice<T> slice)
        {
            this.storage=slice.storage;
            // Begins one before the first element because MoveNext increments before the first
            // read of Current.
            this.pos=slice.start-1;
            this.stop=slice.start+slice.length;
        }

        public T Current
        {
            get
            {
                return storage[this.pos];
            }
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return this.storage[this.pos];
            }
        }

        public bool MoveNext()
        {
            this.pos++;
            return this.pos < this.stop;
        }

        public void Dispose()
        {
        }

        void System.Collections.IEnumerator.Reset()
        {
            throw new NotSupportedException("Reset is not supported");
        }
    }
}
