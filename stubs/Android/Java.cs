// Stands in for the Java interop layer of the Android API (Mono.Android, not served here):
// peer objects with a handle, and Runnable. Only the members that src/ calls.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer,
		TransferLocalRef,
		TransferGlobalRef
	}

	/// <summary>Marks a parameter that takes a generated enum; it has no effect here.</summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}

namespace Java.Lang
{
	/// <summary>A peer object; its handle is non-zero until it is disposed.</summary>
	public class Object : IDisposable
	{
		private static long _nextHandle;

		public Object()
		{
			Handle = new IntPtr(System.Threading.Interlocked.Increment(ref _nextHandle));
		}

		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; private set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			Handle = IntPtr.Zero;
		}
	}

	public interface IRunnable
	{
		void Run();
	}

	public class Runnable : Object, IRunnable
	{
		private readonly Action _action;

		public Runnable(Action action)
		{
			_action = action;
		}

		public void Run()
		{
			_action();
		}
	}
}
