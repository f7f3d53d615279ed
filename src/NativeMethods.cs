using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native engine: the bytes written so far, in one unmanaged block.
/// </summary>
internal struct Engine
{
	public unsafe byte* data;

	public int length;
}

/// <summary>
/// The native handle: its copy of the bytes copied in, and the counts copied in and out.
/// </summary>
internal struct NativeHandle
{
	public unsafe sbyte* primary;

	public int readLength;

	public int writeLength;
}

/// <summary>
/// The native half, over Marshal.AllocHGlobal/FreeHGlobal memory. SetPrimary and SetSecondary return
/// the count copied, or -1 for a null buffer or a negative length; GetByte returns -1 outside the copy.
/// </summary>
internal static class NativeMethods
{
	public unsafe static void WriteBuffer(Engine* engine, byte* buffer, int length)
	{
		int total = engine->length + length;
		// Under Mono, ReAllocHGlobal of IntPtr.Zero throws.
		IntPtr block = (engine->data == null) ? Marshal.AllocHGlobal(total) : Marshal.ReAllocHGlobal(new IntPtr(engine->data), new IntPtr(total));
		Buffer.MemoryCopy(buffer, (byte*)block + engine->length, length, length);
		engine->data = (byte*)block;
		engine->length = total;
	}

	public unsafe static void ResetBuffers(Engine* engine)
	{
		Marshal.FreeHGlobal(new IntPtr(engine->data));
		engine->data = null;
		engine->length = 0;
	}

	public unsafe static byte* GetDataPointer(Engine* engine)
	{
		byte* address = engine->data;
		return address;
	}

	public unsafe static int GetDataLength(Engine* engine)
	{
		int length = engine->length;
		return length;
	}

	public unsafe static int GetByte(NativeHandle* handle, int index)
	{
		int result = (index >= 0 && index < handle->readLength) ? (byte)handle->primary[index] : -1;
		return result;
	}

	public unsafe static int SetPrimary(NativeHandle* handle, sbyte* buffer, int length)
	{
		if (buffer == null || length < 0)
		{
			return -1;
		}
		sbyte* copy = (sbyte*)Marshal.AllocHGlobal(length).ToPointer();
		Buffer.MemoryCopy(buffer, copy, length, length);
		Marshal.FreeHGlobal(new IntPtr(handle->primary));
		handle->primary = copy;
		handle->readLength = length;
		return length;
	}

	public unsafe static int SetSecondary(NativeHandle* handle, sbyte* buffer, int length)
	{
		if (buffer == null || length < 0)
		{
			return -1;
		}
		int count = Math.Min(length, handle->readLength);
		Buffer.MemoryCopy(handle->primary, buffer, length, count);
		handle->writeLength = count;
		return count;
	}

	public unsafe static int GetReadLength(NativeHandle* handle)
	{
		int length = handle->readLength;
		return length;
	}

	public unsafe static int GetWriteLength(NativeHandle* handle)
	{
		int length = handle->writeLength;
		return length;
	}
}
