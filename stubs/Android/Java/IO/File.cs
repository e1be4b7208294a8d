// Stand-in for Mono.Android's Java.IO file classes (File, Reader, FileReader, BufferedReader), handing
// on to System.IO.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// GetFullPath also resolves . and .. segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        // Java's setReadable(readable): the owner's read permission.
        public bool SetReadable(bool readable)
        {
            // A directory gives false here, unlike Java, which sets its mode too.
            if (!System.IO.File.Exists(Path))
            {
                return false;
            }
            var mode = System.IO.File.GetUnixFileMode(Path);
            System.IO.File.SetUnixFileMode(Path, readable ? mode | UnixFileMode.UserRead : mode & ~UnixFileMode.UserRead);
            return true;
        }
    }

    public class Reader : Java.Lang.Object
    {
        internal TextReader Text;

        public void Close() => Text.Dispose();
    }

    public class FileReader : Reader
    {
        public FileReader(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName + " (No such file or directory)");
            }
            Text = new StreamReader(fileName);
        }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader reader)
        {
            Text = reader.Text;
        }

        public string ReadLine() => Text.ReadLine();
    }
}
