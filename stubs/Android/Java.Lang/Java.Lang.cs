// Stand-in for the Java.Lang binding (Java.Lang.Object and the few java.lang types the app uses).
using Android.Runtime;

namespace Java.Lang
{
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public class Object : IJavaObject
	{
		static long nextHandle;
		internal object? boxed;
		IntPtr handle = (IntPtr)Interlocked.Increment(ref nextHandle);

		public Object() { }
		/// <summary>
		/// Handle and ownership are ignored here; Xamarin's binding wraps the given JNI handle.
		/// </summary>
		public Object(IntPtr handle, JniHandleOwnership transfer) { }

		public IntPtr Handle => this.handle;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			this.handle = IntPtr.Zero;
		}

		/// <summary>
		/// A plain C# cast here: it fails for a Java interface the class doesn't implement, where
		/// Xamarin's JavaCast returns a wrapper.
		/// </summary>
		public T JavaCast<T>() where T : class => (T)(object)this;

		public override string ToString() => this.boxed?.ToString() ?? base.ToString()!;
		public override bool Equals(object? obj) => this.boxed != null && obj is Object o ? Equals(this.boxed, o.boxed) : base.Equals(obj);
		public override int GetHashCode() => this.boxed?.GetHashCode() ?? base.GetHashCode();

		static Object Box(object value) => new Object { boxed = value };
		public static implicit operator Object(bool value) => Box(value);
		public static implicit operator Object(int value) => Box(value);
		public static implicit operator Object(long value) => Box(value);
		public static implicit operator Object?(string? value) => value == null ? null : Box(value);
		public static explicit operator bool(Object value) => Convert.ToBoolean(value.boxed);
		public static explicit operator int(Object value) => Convert.ToInt32(value.boxed);
		public static explicit operator long(Object value) => Convert.ToInt64(value.boxed);
		public static explicit operator string?(Object? value) => value?.ToString();
	}

	public interface ICharSequence : IJavaObject
	{
	}

	public sealed class String : Object, ICharSequence
	{
		public String(string value)
		{
			this.boxed = value;
		}
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string? message, System.Exception? inner = null) : base(message, inner) { }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string? message, System.Exception? inner = null) : base(message, inner) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string? message, System.Exception? inner = null) : base(message, inner) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string? message) : base(message) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string? message) : base(message) { }
	}
}
