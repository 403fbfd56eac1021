// Stands in for the Java interop layer of the Android runtime: the Java.Lang.Object base of every
// Java-backed object and the Java exception chain (Java.Lang, Java.IO, Java.Net).
namespace Java.Lang
{
    /// <summary>Base of every Java-backed object. There is no Java peer here, so Dispose frees nothing.</summary>
    public class Object : System.IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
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
    public class IOException : Java.Lang.Exception
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Java.Net
{
    public class SocketException : Java.IO.IOException
    {
        public SocketException()
        {
        }

        public SocketException(string message) : base(message)
        {
        }
    }
}
