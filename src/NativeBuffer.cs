/*
 * Wraps an unmanaged NativeHandle and passes it to NativeMethods calls that read bytes by index,
 * take input and output buffers, and report lengths. The data and aux pointers given at
 * construction are only stored and returned. The handle lives in unmanaged memory from
 * construction until Dispose(true), so every other call must come before Dispose.
 */
using Microsoft.VisualC;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public class NativeBuffer : IDisposable
{
	private unsafe NativeHandle* handle;

	private unsafe sbyte* data;

	private int dataLength;

	private unsafe sbyte* aux;

	private int auxLength;

	/// <summary>
	/// Allocates a zeroed NativeHandle and keeps the caller's data and aux blocks, not copied.
	/// </summary>
	public unsafe NativeBuffer(IntPtr data, int dataLength, IntPtr aux, int auxLength)
	{
		// AllocHGlobal does not zero its memory, so the next line clears every field before any
		// native call reads the handle.
		this.handle = (NativeHandle*)Marshal.AllocHGlobal(sizeof(NativeHandle)).ToPointer();
		*this.handle = default(NativeHandle);
		this.data = (sbyte*)data.ToPointer();
		this.dataLength = dataLength;
		this.aux = (sbyte*)aux.ToPointer();
		this.auxLength = auxLength;
	}

	private unsafe void Release()
	{
		// The handle's primary block is freed first, because reading that field after the handle
		// is freed would touch released memory.
		Marshal.FreeHGlobal(new IntPtr(this.handle->primary));
		Marshal.FreeHGlobal(new IntPtr(this.handle));
	}

	public unsafe int Lookup(int index)
	{
		int result = NativeMethods.GetByte(this.handle, index);
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool TryCopyIn(IntPtr buffer, int length)
	{
		bool success;
		// Only a negative status counts as failure: for example, status 0 returns true and status
		// -1 returns false.
		int status = NativeMethods.SetPrimary(this.handle, (sbyte*)buffer.ToPointer(), length);
		int flag;
		if (status >= 0)
		{
			flag = 1;
		}
		else
		{
			flag = 0;
		}
		success = (flag != 0);
		return success;
	}

	public unsafe int GetCount()
	{
		int count = NativeMethods.GetReadLength(this.handle);
		return count;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool TryCopyOut(IntPtr buffer, int length)
	{
		bool success;
		// Uses the same status rule as TryCopyIn: negative means false.
		int status = NativeMethods.SetSecondary(this.handle, (sbyte*)buffer.ToPointer(), length);
		int flag;
		if (status >= 0)
		{
			flag = 1;
		}
		else
		{
			flag = 0;
		}
		success = (flag != 0);
		return success;
	}

	public unsafe int GetCapacity()
	{
		int capacity = NativeMethods.GetWriteLength(this.handle);
		return capacity;
	}

	public unsafe IntPtr DataPointer()
	{
		IntPtr result;
		result = new IntPtr(this.data);
		return result;
	}

	public int DataLength()
	{
		int length = this.dataLength;
		return length;
	}

	public unsafe IntPtr AuxPointer()
	{
		IntPtr result;
		result = new IntPtr(this.aux);
		return result;
	}

	public int AuxLength()
	{
		int length = this.auxLength;
		return length;
	}

	/// <summary>
	/// Release runs only when disposing is true, so a call with false frees nothing.
	/// </summary>
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.Release();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
