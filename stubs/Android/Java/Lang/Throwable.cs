// Stand-in for Mono.Android's Java exceptions: Java.Lang.Throwable and the exceptions the app catches
// or is thrown. As in Xamarin.Android they are .NET exceptions, so `catch` works on them.
namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        // Prints the exception to the error stream, as Java's printStackTrace does.
        public void PrintStackTrace() => System.Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message)
        {
        }
    }
}
