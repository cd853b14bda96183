// Stand-in for Java.Util.Zip (Xamarin.Android binding): ZipEntry, ZipInputStream, ZipOutputStream
// over System.IO.Compression. As in Java: Read returns -1 at the end of an entry (never 0 for a
// non-empty buffer), NextEntry is null after the last entry, a name ending in "/" is a directory,
// and closing a zip stream closes the stream it wraps.
using System.IO.Compression;

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name)
        {
            if (name == null)
            {
                throw new Java.Lang.Throwable("name");
            }
            if (name.Length > 0xFFFF)
            {
                throw new ArgumentException("entry name too long");
            }
            Name = name;
        }

        public string Name { get; }

        public bool IsDirectory
        {
            get { return Name.EndsWith("/", StringComparison.Ordinal); }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Reads the entries of a zip archive one after another.</summary>
    public class ZipInputStream : Java.Lang.Object
    {
        private readonly Stream input;
        private ZipArchive archive;
        private int nextIndex;
        private Stream entryStream;
        private bool closed;

        public ZipInputStream(Stream input)
        {
            this.input = input ?? throw new Java.Lang.Throwable("in");
        }

        /// <summary>Moves to the next entry (closing the current one); null after the last.</summary>
        public ZipEntry NextEntry
        {
            get
            {
                EnsureOpen();
                CloseEntry();
                if (archive == null)
                {
                    try
                    {
                        // ZipArchive finds entries through the central directory at the end of the
                        // archive, and first reads the whole input into memory if it cannot seek.
                        // Java's ZipInputStream reads local headers in stream order instead, so
                        // the order of entries and which ones appear can differ.
                        archive = new ZipArchive(input, ZipArchiveMode.Read, true);
                    }
                    catch (InvalidDataException e)
                    {
                        // Java returns null from getNextEntry when the input does not start with a
                        // local header, but here such input throws.
                        throw new Java.Lang.Throwable("invalid zip: " + e.Message);
                    }
                }
                if (nextIndex >= archive.Entries.Count)
                {
                    return null;
                }
                ZipArchiveEntry current = archive.Entries[nextIndex++];
                var entry = new ZipEntry(current.FullName);
                if (!entry.IsDirectory)
                {
                    entryStream = current.Open();
                }
                return entry;
            }
        }

        /// <summary>Bytes of the current entry; -1 at its end (or with no entry open).</summary>
        public int Read(byte[] b, int off, int len)
        {
            EnsureOpen();
            if (off < 0 || len < 0 || len > b.Length - off)
            {
                throw new IndexOutOfRangeException();
            }
            if (len == 0)
            {
                return 0;
            }
            if (entryStream == null)
            {
                return -1;
            }
            int read;
            try
            {
                read = entryStream.Read(b, off, len);
            }
            catch (InvalidDataException e)
            {
                throw new Java.Lang.Throwable("invalid entry: " + e.Message);
            }
            if (read <= 0)
            {
                entryStream.Dispose();
                entryStream = null;
                return -1;
            }
            return read;
        }

        public void CloseEntry()
        {
            EnsureOpen();
            if (entryStream != null)
            {
                entryStream.Dispose();
                entryStream = null;
            }
        }

        private void EnsureOpen()
        {
            if (closed)
            {
                throw new IOException("Stream closed");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
            {
                entryStream?.Dispose();
                entryStream = null;
                archive?.Dispose();
                input.Dispose();
                closed = true;
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Writes a zip archive entry by entry.</summary>
    public class ZipOutputStream : Java.Lang.Object
    {
        private readonly Stream output;
        private readonly HashSet<string> names = new HashSet<string>();
        private ZipArchive archive;
        private Stream entryStream;
        private bool finished;
        private bool closed;

        public ZipOutputStream(Stream output)
        {
            this.output = output ?? throw new Java.Lang.Throwable("out");
        }

        /// <summary>Starts a new entry (closing the current one); a repeated name throws, as in Java.</summary>
        public void PutNextEntry(ZipEntry e)
        {
            EnsureWritable();
            CloseEntry();
            if (!names.Add(e.Name))
            {
                throw new Java.Lang.Throwable("duplicate entry: " + e.Name);
            }
            if (archive == null)
            {
                archive = new ZipArchive(output, ZipArchiveMode.Create, true);
            }
            ZipArchiveEntry entry = archive.CreateEntry(e.Name, CompressionLevel.Optimal);
            entryStream = entry.Open();
        }

        public void Write(byte[] b, int off, int len)
        {
            EnsureWritable();
            if (off < 0 || len < 0 || len > b.Length - off)
            {
                throw new IndexOutOfRangeException();
            }
            if (entryStream == null)
            {
                throw new Java.Lang.Throwable("no current ZIP entry");
            }
            entryStream.Write(b, off, len);
        }

        public void CloseEntry()
        {
            EnsureWritable();
            if (entryStream != null)
            {
                entryStream.Dispose();
                entryStream = null;
            }
        }

        /// <summary>Writes the archive's central directory; the wrapped stream stays open.</summary>
        public void Finish()
        {
            if (closed)
            {
                throw new IOException("Stream closed");
            }
            if (finished)
            {
                return;
            }
            CloseEntry();
            if (archive == null)
            {
                // Java refuses an archive without entries.
                throw new Java.Lang.Throwable("ZIP file must have at least one entry");
            }
            archive.Dispose();
            output.Flush();
            finished = true;
        }

        private void EnsureWritable()
        {
            if (closed)
            {
                throw new IOException("Stream closed");
            }
            if (finished)
            {
                throw new Java.Lang.Throwable("ZipOutputStream is finished");
            }
        }

        /// <summary>Finishes the archive and closes the wrapped stream.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !closed)
            {
                try
                {
                    if (!finished)
                    {
                        Finish();
                    }
                }
                finally
                {
                    closed = true;
                    output.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
