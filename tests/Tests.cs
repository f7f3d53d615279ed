/*
 * Xunit tests that drive NativeWriter and NativeBuffer through pinned or unmanaged memory and
 * check the results with Read.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public class Tests
{
	/// <summary>
	/// Copies count bytes from an unmanaged address into a new array; count must not exceed what is
	/// readable there.
	/// </summary>
	private static byte[] Read(IntPtr address, int count)
	{
		byte[] bytes = new byte[count];
		Marshal.Copy(address, bytes, 0, count);
		return bytes;
	}

	[Fact]
	public void WritesAppendAndCloseEmpties()
	{
		using (NativeWriter writer = new NativeWriter(IntPtr.Zero, 0, IntPtr.Zero, 0))
		{
			foreach (string text in new[] { "ab", "cde" })
			{
				byte[] bytes = Encoding.ASCII.GetBytes(text);
				GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
				writer.Write(pin.AddrOfPinnedObject(), bytes.Length);
				// Freed before the reads below, so the assertions expect the writer to keep its
				// own copy of each write.
				pin.Free();
			}
			Assert.Equal(5, writer.GetWrittenCount());
			Assert.Equal("abcde", Encoding.ASCII.GetString(Read(writer.GetBufferAddress(), 5)));
			writer.Close();
			Assert.Equal(0, writer.GetWrittenCount());
			Assert.Equal(IntPtr.Zero, writer.GetBufferAddress());
		}
	}

	[Fact]
	public void CopiesInLooksUpAndCopiesOut()
	{
		using (NativeBuffer buffer = new NativeBuffer(IntPtr.Zero, 0, IntPtr.Zero, 0))
		{
			byte[] bytes = { 7, 200, 9 };
			GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			Assert.True(buffer.TryCopyIn(pin.AddrOfPinnedObject(), 3));
			pin.Free();
			Assert.Equal(3, buffer.GetCount());
			// Byte 200 comes back as 200, not negative, and index 3, one past the count, gives -1.
			Assert.Equal(new[] { 7, 200, 9, -1 }, new[] { buffer.Lookup(0), buffer.Lookup(1), buffer.Lookup(2), buffer.Lookup(3) });
			IntPtr target = Marshal.AllocHGlobal(2);
			Assert.True(buffer.TryCopyOut(target, 2));
			Assert.Equal(new byte[] { 7, 200 }, Read(target, 2));
			Marshal.FreeHGlobal(target);
			Assert.Equal(2, buffer.GetCapacity());
			// A null address fails in both directions and leaves the copied-in count at 3.
			Assert.False(buffer.TryCopyIn(IntPtr.Zero, 3));
			Assert.False(buffer.TryCopyOut(IntPtr.Zero, 3));
			Assert.Equal(3, buffer.GetCount());
		}
	}
}
