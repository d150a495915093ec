/*
 * Packs several variable-length arrays of T into one NativeArray, so that all of them share a
 * single allocation and a single Dispose. Each constructor first fills starts with the offset of
 * each sub-array and counts with its length, and then allocates linear at the summed size. The
 * indexer returns a sub-array view of linear, and two of the constructors copy their sources
 * through that view. Dispose frees all three native arrays together.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;

//
// Essentially a List<NativeArray<T>>, except it is a single contiguous allocation
// and the sub-arrays can be directly read-only indexed in jobs.
//
public struct NativeArrayOfArrays<T> :
	IDisposable
	where T : struct
{
	/// <summary>
	/// Offset of each sub-array within linear; entry i pairs with counts[i], and both arrays have
	/// one entry per sub-array.
	/// </summary>
	[ReadOnly] public NativeArray<int> starts;
	[ReadOnly] public NativeArray<int> counts;
	//
	public NativeArray<T> linear;
	
	public NativeArrayOfArrays(IList<int> _counts, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
	{
		starts = new NativeArray<int>(_counts.Count, allocator, NativeArrayOptions.UninitializedMemory);
		counts = new NativeArray<int>(_counts.Count, allocator, NativeArrayOptions.UninitializedMemory);
		int start = 0;
		// Running prefix sum: counts {3,0,2} give starts {0,3,3}, and start ends at 5, the length
		// of linear. A zero count gives an empty sub-array at the same offset as the next one.
		for (int i = 0 ; i < _counts.Count ; ++i)
		{
			starts[i] = start;
			counts[i] = _counts[i];
			start += _counts[i];
		}
		
		linear = new NativeArray<T>(start, allocator, options);
	}
	
	public NativeArrayOfArrays(int m, int n, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
	{
		starts = new NativeArray<int>(m, allocator, NativeArrayOptions.UninitializedMemory);
		counts = new NativeArray<int>(m, allocator, NativeArrayOptions.UninitializedMemory);
		// Fixed-size grid: m=3, n=4 gives starts {0,4,8}, every count 4, and 12 elements in
		// linear.
		for (int i = 0 ; i < m ; ++i)
		{
			starts[i] = n * i;
			counts[i] = n;
		}
		
		linear = new NativeArray<T>(m * n, allocator, options);
	}
	
	public NativeArrayOfArrays(IList<NativeArray<T>> lists, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
	{
		starts = new NativeArray<int>(lists.Count, allocator, NativeArrayOptions.UninitializedMemory);
		counts = new NativeArray<int>(lists.Count, allocator, NativeArrayOptions.UninitializedMemory);
		int start = 0;
		for (int i = 0 ; i < lists.Count ; ++i)
		{
			starts[i] = start;
			counts[i] = lists[i].Length;
			start += lists[i].Length;
		}
		
		linear = new NativeArray<T>(start, allocator, options);
		// this[i] is a view into linear, so CopyFrom writes straight into the packed storage; this
		// copy must come after linear is allocated.
		for (int i = 0 ; i < lists.Count ; ++i)
			this[i].CopyFrom(lists[i]);
	}
	
	public NativeArrayOfArrays(IList<T[]> lists, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
	{
		starts = new NativeArray<int>(lists.Count, allocator, NativeArrayOptions.UninitializedMemory);
		counts = new NativeArray<int>(lists.Count, allocator, NativeArrayOptions.UninitializedMemory);
		int start = 0;
		for (int i = 0 ; i < lists.Count ; ++i)
		{
			starts[i] = start;
			counts[i] = lists[i].Length;
			start += lists[i].Length;
		}
		
		linear = new NativeArray<T>(start, allocator, options);
		for (int i = 0 ; i < lists.Count ; ++i)
			this[i].CopyFrom(lists[i]);
	}
	
	/// <summary>
	/// GetSubArray returns a view that shares linear's memory, so writes through it change linear
	/// and no copy is made.
	/// </summary>
	public NativeArray<T> this[int index] => linear.GetSubArray(starts[index], counts[index]);
	
	/// <summary>
	/// Number of sub-arrays, not the total element count; that total is linear.Length.
	/// </summary>
	public int Length => starts.Length;
	public bool IsCreated => linear.IsCreated;
	
	/// <summary>
	/// Sub-array views taken from the indexer become invalid once linear is disposed.
	/// </summary>
	public void Dispose()
	{
		linear.Dispose();
		starts.Dispose();
		counts.Dispose();
	}
}
