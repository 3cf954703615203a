using System;
using System.Buffers;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace RALROVO.Core.Nt.Base64
{
	public partial class Base64Helpers
	{
		/// <summary>
		/// Function pointers bound once in the static constructor to non-public Convert methods,
		/// found by name and signature through reflection.
		/// </summary>
		private static readonly unsafe delegate*<char*, int, int> s_FromBase64ComputeResultLength;

		private static readonly unsafe delegate*<char*, int, byte*, int, void> s_FromBase64Decode;

		/// <summary>
		/// Gets the decoded value of some base64 chars
		/// </summary>
		/// <param name="base64Chars"></param>
		/// <param name="pool">Pool to rent the buffer from</param>
		/// <param name="length">Returned buffer length</param>
		/// <returns>Array containing decoded bytes. The array is rented from the array pool and must be returned</returns>
		public static byte[] GetDecodedBase64(ReadOnlySpan<char> base64Chars, ArrayPool<byte> pool, out int length)
		{
			length = Base64Helpers.GetDecodedBase64Length(base64Chars);
			// Rent may return a larger array, so only the first length bytes are decoded; callers
			// must return the array to the same pool.
			byte[] buffer = pool.Rent(length);
			// Zero-length input skips decoding, though an array is still rented.
			if (length > 0)
			{
				Base64Helpers.DecodeBase64(base64Chars, buffer.AsSpan(0, length));
			}
			return buffer;
		}

		static unsafe Base64Helpers()
		{
			// If Convert lacks a method with this exact name and signature, GetMethod returns null
			// and the type initializer fails.
			MethodInfo method = typeof(Convert).GetMethod("FromBase64_ComputeResultLength", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[]
			{
				typeof(char*),
				typeof(int)
			}, null);
			// PrepareMethod compiles the method so GetFunctionPointer yields callable native code.
			RuntimeHelpers.PrepareMethod(method.MethodHandle);
			RuntimeMethodHandle methodHandle = method.MethodHandle;
			Base64Helpers.s_FromBase64ComputeResultLength = (delegate*<char*, int, int>)(void*)methodHandle.GetFunctionPointer();
			method = typeof(Convert).GetMethod("FromBase64_Decode", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[]
			{
				typeof(char*),
				typeof(int),
				typeof(byte*),
				typeof(int)
			}, null);
			RuntimeHelpers.PrepareMethod(method.MethodHandle);
			methodHandle = method.MethodHandle;
			Base64Helpers.s_FromBase64Decode = (delegate*<char*, int, byte*, int, void>)(void*)methodHandle.GetFunctionPointer();
		}
	}
}
