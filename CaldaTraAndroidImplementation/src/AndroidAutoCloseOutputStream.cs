using System;
using System.IO;
using Android.OS;

namespace CaldaTra.AndroidImplementation
{
    /// <summary>
    /// Write-only System.IO.Stream over a ParcelFileDescriptor.AutoCloseOutputStream, so a document
    /// picked in the system save picker can be written like any other stream. Disposing closes the
    /// Java stream and with it the file descriptor.
    /// </summary>
    public class AndroidAutoCloseOutputStream : Stream
    {
        private ParcelFileDescriptor.AutoCloseOutputStream output;

        public AndroidAutoCloseOutputStream(ParcelFileDescriptor.AutoCloseOutputStream output)
        {
            this.output = output ?? throw new ArgumentNullException(nameof(output));
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        /// <summary>
        /// False once disposed, since Dispose clears the field.
        /// </summary>
        public override bool CanWrite => output != null;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Argument checks run before the disposed check, so bad arguments throw
            // ArgumentException even on a disposed stream.
            ValidateBufferArguments(buffer, offset, count);
            if (output == null)
            {
                throw new ObjectDisposedException(nameof(AndroidAutoCloseOutputStream));
            }
            output.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            // Does nothing after disposal rather than throwing.
            output?.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && output != null)
            {
                // Flushed, then closed. Clearing the field makes a second Dispose do nothing and
                // makes later writes throw ObjectDisposedException.
                output.Flush();
                output.Close();
                output = null;
            }
            base.Dispose(disposing);
        }
    }
}
