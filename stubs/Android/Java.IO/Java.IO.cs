// Stand-in for the Java.IO binding: File and the exceptions the app catches.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) => this.AbsolutePath = System.IO.Path.GetFullPath(path);
		public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }

		public string AbsolutePath { get; }
		public string Path => this.AbsolutePath;
		public override string ToString() => this.AbsolutePath;
	}

	/// <summary>An open file of the stand-in: the path of the file it stands for.</summary>
	public sealed class FileDescriptor : Java.Lang.Object
	{
		internal FileDescriptor(string path) => this.Path = path;
		internal string Path { get; }
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException(string? message = null) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string? message = null) : base(message) { }
	}
}
