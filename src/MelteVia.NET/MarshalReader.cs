/*
 * Reads values one after another from unmanaged memory, moving an internal pointer past each
 * value, so calls must follow the native layout in order. Arrays are laid out as a pointer-sized
 * element count followed by a pointer to a table of element pointers; ReadPtrArray and
 * ReadStringAnsiArray read that header, then walk the table with a second reader.
 */
using System;
using System.Runtime.InteropServices;

namespace MelteVia.NET {
	sealed class MarshalReader {

		IntPtr m_Ptr;

		public MarshalReader(IntPtr ptr) {
			if(ptr == IntPtr.Zero) throw new ArgumentException("ptr");
			m_Ptr = ptr;
		}

		public IntPtr ReadIntPtr() {
			var tmp = Marshal.ReadIntPtr(m_Ptr);
			m_Ptr = IntPtr.Add(m_Ptr, IntPtr.Size);
			return tmp;
		}

		public void ReadBytes(byte[] buffer, int offset, int count) {
			Marshal.Copy(m_Ptr, buffer, offset, count);
			m_Ptr = IntPtr.Add(m_Ptr, count);
		}

		public int ReadInt32() {
			var tmp = Marshal.ReadInt32(m_Ptr);
			m_Ptr = IntPtr.Add(m_Ptr, sizeof(Int32));
			return tmp;
		}

		public Int64 ReadInt64() {
			var tmp = Marshal.ReadInt64(m_Ptr);
			m_Ptr = IntPtr.Add(m_Ptr, sizeof(Int64));
			return tmp;
		}

		/// <summary>
		/// The count is pointer-sized: four bytes in a 32-bit process, eight in a 64-bit one, where
		/// a count above int.MaxValue makes Convert.ToInt32 throw OverflowException.
		/// </summary>
		public int ReadArraySize() {
			switch(IntPtr.Size) {
				case 4: return ReadInt32();
				case 8: return Convert.ToInt32(ReadInt64());
				default: throw new NotSupportedException("Unsupported IntPtr size");
			}
		}

		public string[] ReadStringAnsiArray() {
			string[] result = new string[ReadArraySize()];
			var reader = new MarshalReader(ReadIntPtr());
			for(int i = 0; i < result.Length; i++) {
				result[i] = Marshal.PtrToStringAnsi(reader.ReadIntPtr());
			}
			return result;
		}

		public T ReadPtr<T>() {
			return (T)Marshal.PtrToStructure(ReadIntPtr(), typeof(T));
		}

		public T[] ReadPtrArray<T>() {
			T[] result = new T[ReadArraySize()];
			var reader = new MarshalReader(ReadIntPtr());
			for(int i = 0; i < result.Length; i++) {
				result[i] = reader.ReadPtr<T>();
			}
			return result;
		}

	}

}
