/*
 * Pins a UTF-8 text, appends it twice through a NativeWriter and reads the result back, then
 * copies it into a NativeBuffer and copies half of it out, printing what each step reports.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Writes a text twice through a NativeWriter and copies it into a NativeBuffer, printing what each gives back.
/// </summary>
public static class Example
{
	public static void Main(string[] args)
	{
		byte[] text = Encoding.UTF8.GetBytes(args.Length > 0 ? args[0] : "example");
		// Pinned so the address stays fixed while native code reads it, and freed only after both
		// blocks have used it.
		GCHandle pin = GCHandle.Alloc(text, GCHandleType.Pinned);
		IntPtr address = pin.AddrOfPinnedObject();
		using (NativeWriter writer = new NativeWriter(IntPtr.Zero, 0, IntPtr.Zero, 0))
		{
			writer.Write(address, text.Length);
			// The second write appends, so "example" prints as written 14: exampleexample.
			writer.Write(address, text.Length);
			byte[] written = new byte[writer.GetWrittenCount()];
			Marshal.Copy(writer.GetBufferAddress(), written, 0, written.Length);
			Console.WriteLine("written {0}: {1}", written.Length, Encoding.UTF8.GetString(written));
		}
		using (NativeBuffer buffer = new NativeBuffer(IntPtr.Zero, 0, IntPtr.Zero, 0))
		{
			buffer.TryCopyIn(address, text.Length);
			Console.WriteLine("count {0}, first byte {1}", buffer.GetCount(), buffer.Lookup(0));
			// Integer division: 7 bytes give a 3-byte target, so only the first part is copied
			// out.
			byte[] shorter = new byte[text.Length / 2];
			GCHandle target = GCHandle.Alloc(shorter, GCHandleType.Pinned);
			buffer.TryCopyOut(target.AddrOfPinnedObject(), shorter.Length);
			target.Free();
			Console.WriteLine("copied out {0}: {1}", buffer.GetCapacity(), Encoding.UTF8.GetString(shorter));
		}
		pin.Free();
	}
}
