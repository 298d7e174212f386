// Stand-in for Mono.Android's Java.Lang and Java.IO bindings: the Java exceptions thrown,
// java.io.File on the device folder, asset file descriptors.
using System.IO;

namespace Java.Lang
{
    /// <summary>As in Xamarin, Java throwables are .NET exceptions.</summary>
    public class Throwable(string message) : System.Exception(message);

    public class SecurityException(string message) : Throwable(message);

    public class IllegalArgumentException(string message) : Throwable(message);

    public class IllegalStateException(string message) : Throwable(message);
}

namespace Java.IO
{
    public class File(string pathname)
    {
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child))
        {
        }

        public string AbsolutePath { get; } = System.IO.Path.GetFullPath(pathname);

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

        /// <summary>Makes the folder and its parents; false if it exists.</summary>
        public bool Mkdirs() => !Exists() && Directory.CreateDirectory(AbsolutePath).Exists;

        public override string ToString() => AbsolutePath;
    }

    public class FileDescriptor(string path)
    {
        internal string Path => path;
    }

    public class FileNotFoundException(string message) : Java.Lang.Throwable(message);
}
