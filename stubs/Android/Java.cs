// Stand-in for the Java bindings of Mono.Android that the head uses: Java.Lang and Java.IO.
using System;

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class Object : IDisposable
    {
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// This stub only sets the flag, whereas Mono.Android's Dispose also drops the reference to
        /// the Java peer.
        /// </summary>
        public void Dispose() => IsDisposed = true;
    }

    public class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    public class Integer : Object
    {
        readonly int _value;

        public Integer(int value) => _value = value;

        public int IntValue() => _value;
    }

    public class Boolean : Object
    {
        readonly bool _value;

        public Boolean(bool value) => _value = value;

        public bool BooleanValue() => _value;
    }

    public class Class : Object
    {
        public Type Type { get; private set; }

        public static Class FromType(Type type) => new Class { Type = type };
    }

    /// <summary>
    /// Derives straight from System.Exception, not from Java.Lang.Throwable as in Mono.Android.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }
    }
}
