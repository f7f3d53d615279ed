/*
 * Holds an unmanaged Engine that Write feeds through NativeMethods. GetBufferAddress and
 * GetWrittenCount read results back from the same engine. The data and aux pointers are stored and
 * returned unchanged. Close and Release both call ResetBuffers, but only Release also frees the
 * engine, so Dispose(true) must be the last call.
 */
using Microsoft.VisualC;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public class NativeWriter : IDisposable
{
	private unsafe Engine* engine;

	private unsafe sbyte* data;

	private int dataLength;

	private unsafe sbyte* aux;

	private int auxLength;

	/// <summary>
	/// Allocates a zeroed Engine and keeps the caller's data and aux blocks, not copied.
	/// </summary>
	public unsafe NativeWriter(IntPtr data, int dataLength, IntPtr aux, int auxLength)
	{
		// AllocHGlobal memory is not cleared, so the next line zeroes the Engine before
		// NativeMethods sees it.
		this.engine = (Engine*)Marshal.AllocHGlobal(sizeof(Engine)).ToPointer();
		*this.engine = default(Engine);
		this.data = (sbyte*)data.ToPointer();
		this.dataLength = dataLength;
		this.aux = (sbyte*)aux.ToPointer();
		this.auxLength = auxLength;
	}

	private unsafe void Release()
	{
		// ResetBuffers runs while the engine struct is still allocated, before FreeHGlobal
		// releases it.
		NativeMethods.ResetBuffers(this.engine);
		Marshal.FreeHGlobal(new IntPtr(this.engine));
	}

	public unsafe void Close()
	{
		NativeMethods.ResetBuffers(this.engine);
	}

	public unsafe void Write(IntPtr buffer, int length)
	{
		// The caller's pointer goes straight to native code, so it must stay valid for length
		// bytes during the call.
		NativeMethods.WriteBuffer(this.engine, (byte*)buffer.ToPointer(), length);
	}

	public unsafe IntPtr GetBufferAddress()
	{
		IntPtr result;
		byte* address = NativeMethods.GetDataPointer(this.engine);
		result = new IntPtr(address);
		return result;
	}

	public unsafe int GetWrittenCount()
	{
		int count = NativeMethods.GetDataLength(this.engine);
		return count;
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
