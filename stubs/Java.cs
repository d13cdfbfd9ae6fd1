// Stand-in for Mono.Android's Java.* bindings (Java.Lang.Object, Runtime/Process, Java.IO files and streams,
// Java.Util.Zip, Java.Interop.Export) over System.IO and System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        /// <summary>
        /// Every object gets the same fixed handle of 1 here rather than a JNI reference to a Java
        /// peer, and only Dispose changes it, to zero.
        /// </summary>
        public IntPtr Handle { get; private set; } = new IntPtr(1);

        public void Dispose()
        {
            Dispose(true);
            Handle = IntPtr.Zero;
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();

        public static Runtime GetRuntime() => runtime;

        /// <summary>The device has one program the app runs: logcat, which reads the device log (Android.Util.Log).</summary>
        public Process Exec(string command)
        {
            // Only a command starting with logcat runs here, and any other throws IOException,
            // while Java's Runtime.exec starts whatever program the command names.
            if (!command.StartsWith("logcat"))
                throw new IOException("Cannot run program \"" + command + "\"");
            return new Process(Android.Util.Log.Open());
        }
    }

    public class Process : Object
    {
        internal Process(Stream input) { InputStream = input; }

        public Stream InputStream { get; }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

        public string AbsolutePath { get; }

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

        /// <summary>
        /// Only files are deleted here, so a directory gives false, while Java's File.delete also
        /// removes an empty directory.
        /// </summary>
        public bool Delete()
        {
            if (!System.IO.File.Exists(AbsolutePath))
                return false;
            System.IO.File.Delete(AbsolutePath);
            return true;
        }

        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            System.IO.File.Create(AbsolutePath).Dispose();
            return true;
        }
    }

    public class Writer : Java.Lang.Object
    {
        internal TextWriter Inner;

        public virtual void Write(string text) => Inner.Write(text);
        public virtual void Flush() => Inner.Flush();
        public virtual void Close() => Inner.Dispose();
    }

    public class FileWriter : Writer
    {
        public FileWriter(File file) { Inner = new StreamWriter(file.AbsolutePath, false); }
    }

    public class BufferedWriter : Writer
    {
        /// <summary>
        /// The wrapper shares the wrapped writer's TextWriter and adds no buffer of its own, so
        /// writes go straight to the file's StreamWriter and closing either writer closes both.
        /// </summary>
        public BufferedWriter(Writer writer) { Inner = writer.Inner; }
    }

    public class Reader : Java.Lang.Object
    {
        internal TextReader Inner;
    }

    public class InputStreamReader : Reader
    {
        public InputStreamReader(Stream stream) { Inner = new StreamReader(stream); }
    }

    public class BufferedReader : Reader
    {
        public BufferedReader(Reader reader) { Inner = reader.Inner; }

        public string ReadLine() => Inner.ReadLine();
    }
}

namespace Java.Util
{
    /// <summary>The device's language: the host's culture, written as Java writes it (en_US).</summary>
    public sealed class Locale : Java.Lang.Object
    {
        readonly string name;

        Locale(string name) { this.name = name; }

        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture.Name is var n && n.Length > 0 ? n.Replace('-', '_') : "en_US");

        public override string ToString() => name;
    }

    public interface IEnumeration : Android.Runtime.IJavaObject
    {
        bool HasMoreElements { get; }
        Java.Lang.Object NextElement();
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name) { Name = name; }

        public string Name { get; }
        public long Size { get; internal set; } = -1;
    }

    // Reads a zip file's entries; the archive stays open for GetInputStream until Close.
    public class ZipFile : Java.Lang.Object
    {
        readonly ZipArchive archive;

        public ZipFile(string name) { archive = new ZipArchive(System.IO.File.OpenRead(name), ZipArchiveMode.Read); }

        public IEnumeration Entries() => new Enumeration(archive.Entries.Select(e => (Java.Lang.Object)new ZipEntry(e.FullName) { Size = e.Length }).ToList());

        public Stream GetInputStream(ZipEntry entry) => archive.GetEntry(entry.Name)?.Open();

        public void Close() => archive.Dispose();

        protected override void Dispose(bool disposing) => archive.Dispose();

        class Enumeration : Java.Lang.Object, IEnumeration
        {
            readonly Queue<Java.Lang.Object> items;

            public Enumeration(IEnumerable<Java.Lang.Object> all) { items = new Queue<Java.Lang.Object>(all); }

            public bool HasMoreElements => items.Count > 0;

            /// <summary>
            /// An empty queue throws InvalidOperationException here, where Java's nextElement
            /// throws NoSuchElementException.
            /// </summary>
            public Java.Lang.Object NextElement() => items.Dequeue();
        }
    }

    // Reads entries one after another from a stream; Read reads the current entry's data.
    public class ZipInputStream : Java.Lang.Object
    {
        readonly Stream baseStream;
        readonly ZipArchive archive;
        int next;
        Stream current;

        public ZipInputStream(Stream stream)
        {
            baseStream = stream;
            archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
        }

        public ZipEntry NextEntry
        {
            get
            {
                current?.Dispose();
                current = null;
                if (next >= archive.Entries.Count)
                    return null;
                var e = archive.Entries[next++];
                current = e.Open();
                return new ZipEntry(e.FullName) { Size = e.Length };
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (current == null)
                return -1;
            int n = current.Read(buffer, offset, count);
            // A count of 0 also gives -1 here, where Java's ZipInputStream.read returns 0 for a
            // zero length.
            return n == 0 ? -1 : n;
        }

        public void Close()
        {
            current?.Dispose();
            archive.Dispose();
            baseStream.Dispose();
        }
    }

    // Writes entries one after another to a stream; Close writes the zip directory and closes the stream.
    public class ZipOutputStream : Java.Lang.Object
    {
        readonly Stream baseStream;
        readonly ZipArchive archive;
        Stream current;

        public ZipOutputStream(Stream stream)
        {
            baseStream = stream;
            archive = new ZipArchive(stream, ZipArchiveMode.Create, true);
        }

        public void PutNextEntry(ZipEntry entry)
        {
            current?.Dispose();
            current = archive.CreateEntry(entry.Name).Open();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (count > 0)
                current.Write(buffer, offset, count);
        }

        public void Close()
        {
            current?.Dispose();
            archive.Dispose();
            baseStream.Dispose();
        }
    }
}
