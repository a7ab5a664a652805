/*
 * Holds at most capacity items in a ring array read from _head; EnQueue overwrites the oldest when
 * full, DeQueueAtSeq removes one by position and closes the gap, and enumeration yields the items
 * from oldest to newest.
 */
using System.Collections.Generic;

/// <summary>
/// Bounded queue: when full, EnQueue drops the oldest entry. Positions count from 1 at the oldest.
/// </summary>
public class CircularQueue<T> {
	private T[] _items;
	private int _head = 0;
	private int _count = 0;

	public CircularQueue(int capacity) {
		_items = new T[capacity];
	}

	public void EnQueue(T item) {
		if(_count == _items.Length) {
			_items[_head] = default(T);
			_head = (_head + 1) % _items.Length;
			_count--;
		}
		// The slot after the newest wraps round, e.g. capacity 3, _head 2, _count 1 gives index 0.
		_items[(_head + _count) % _items.Length] = item;
		_count++;
	}

	public T DeQueueAtSeq(int seq) {
		if(seq < 1 || seq > _count) { return default(T); }
		T item = _items[(_head + seq - 1) % _items.Length];
		// Each later item moves one place toward the head, so the remaining ones stay in a row.
		for(int i = seq; i < _count; i++) {
			_items[(_head + i - 1) % _items.Length] = _items[(_head + i) % _items.Length];
		}
		_count--;
		_items[(_head + _count) % _items.Length] = default(T);
		return item;
	}

	public IEnumerator<T> GetEnumerator() {
		for(int i = 0; i < _count; i++) {
			yield return _items[(_head + i) % _items.Length];
		}
	}
}
