/*
 * Growable array whose first Count slots hold the live items; removal moves the last item into the
 * gap, so order is not kept.
 */
using UnityEngine;

public class ArrayExt<T>
{
	public T[] data;
	private int count=0;
	public ArrayExt(int maxSize){ data = new T[maxSize];  }
	public int Count{ get{ return count; }   }
	/// <summary>
	/// Only resets the count, so old references stay in data; Clear sets them to default.
	/// </summary>
	public void ClearFast() { count = 0; }
	public void Clear(){
		for(int i=0; i<count; i++) data [i] = default(T);
		count=0;
	}
	public int IndexOf(T item){
		for(int i=0; i<count; i++) if(data[i].Equals(item)) return i;
		return -1;
	}
	public bool Contains(T item){ return IndexOf(item)!=-1; }
	public void RemoveAt(int i){
		data [i] = data [count - 1];
		data [count - 1] = default(T);
		count--;
	}
	public void Remove(T item){
		for(int i=0; i<count; i++) if(data[i].Equals(item)){ RemoveAt(i); break; }
	}
	public void Add(T item){
		if(count >= data.Length){
			// Grows by half, at least one slot: capacity 4 becomes 6, and 0 becomes 1.
			T[] newData = new T[Mathf.Max((int)(data.Length * 1.5f), data.Length + 1)];
			for(int i=0; i<count; i++) { newData [i] = data [i]; data[i]=default(T); }
			data = newData;
		}
		data [count] = item;
		count++;

	}

}
