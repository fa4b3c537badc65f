// Replacement for the WinRT Windows.Storage.Streams types (IBuffer, DataReader, DataWriter and the stream
// interfaces) and for WindowsRuntimeBufferExtensions.AsBuffer, over byte arrays and System.IO streams.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; set; }
    }

    /// <summary>A buffer over a byte array, which it shares and does not copy.</summary>
    sealed class ArrayBuffer : IBuffer
    {
        internal ArrayBuffer(byte[] data, uint length)
        {
            Data = data;
            Length = length;
        }

        internal byte[] Data { get; }

        public uint Length { get; set; }

        internal byte[] ToArray()
        {
            var result = new byte[Length];
            Array.Copy(Data, result, Length);
            return result;
        }
    }

    public enum ByteOrder
    {
        LittleEndian = 0,
        BigEndian = 1
    }

    public enum UnicodeEncoding
    {
        Utf8 = 0,
        Utf16LE = 1
    }

    public enum InputStreamOptions
    {
        None = 0,
        Partial = 1
    }

    public interface IInputStream : IDisposable
    {
        IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IOutputStream : IDisposable
    {
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);
        IAsyncOperation<bool> FlushAsync();
    }

    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        ulong Size { get; }
        IOutputStream GetOutputStreamAt(ulong position);
    }

    /// <summary>The WinRT stream interfaces over a System.IO stream. Socket failures surface with the
    /// HRESULT of their Win32 socket error, as WinRT reports them.</summary>
    sealed class StreamAdapter : IRandomAccessStream
    {
        readonly Stream _stream;

        internal StreamAdapter(Stream stream)
        {
            _stream = stream;
        }

        public ulong Size => (ulong)_stream.Length;

        public IOutputStream GetOutputStreamAt(ulong position)
        {
            // In this stub, the one shared position moves and this same adapter is returned, so
            // later reads and writes through any reference start there, whereas Windows hands back
            // a separate output stream at that position.
            _stream.Position = (long)position;
            return this;
        }

        public IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            return Run(async () =>
            {
                // Only a buffer made here, by AsBuffer or DetachBuffer, passes this cast; any
                // other IBuffer throws InvalidCastException, unlike Windows, which takes any
                // IBuffer.
                var target = (ArrayBuffer)buffer;
                int total = 0;
                do
                {
                    int read = await _stream.ReadAsync(target.Data, total, (int)count - total);
                    if (read == 0) break;
                    total += read;
                } while (options == InputStreamOptions.None && total < count);
                target.Length = (uint)total;
                return buffer;
            });
        }

        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            return Run(async () =>
            {
                await _stream.WriteAsync(((ArrayBuffer)buffer).Data, 0, (int)buffer.Length);
                return buffer.Length;
            });
        }

        public IAsyncOperation<bool> FlushAsync()
        {
            return Run(async () =>
            {
                await _stream.FlushAsync();
                return true;
            });
        }

        public void Dispose() => _stream.Dispose();

        static IAsyncOperation<T> Run<T>(Func<Task<T>> operation)
        {
            return Task.Run(async () =>
            {
                try
                {
                    return await operation();
                }
                catch (IOException ex) when (ex.InnerException is SocketException)
                {
                    throw new COMException(ex.Message, unchecked((int)0x80070000) | (int)((SocketException)ex.InnerException).SocketErrorCode);
                }
            }).AsAsyncOperation();
        }
    }

    public sealed class DataReader
    {
        readonly byte[] _data;
        int _position;

        internal DataReader(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Defaults to LittleEndian in this stub, unlike Windows, where a new DataReader reads
        /// big-endian until ByteOrder is set.
        /// </summary>
        public ByteOrder ByteOrder { get; set; }

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(((ArrayBuffer)buffer).ToArray());

        public void ReadBytes(byte[] value)
        {
            if (_data.Length - _position < value.Length)
                throw new ArgumentOutOfRangeException(nameof(value), "Not enough data left in the reader.");
            Array.Copy(_data, _position, value, 0, value.Length);
            _position += value.Length;
        }

        public int ReadInt32()
        {
            var bytes = new byte[4];
            ReadBytes(bytes);
            if ((ByteOrder == ByteOrder.BigEndian) == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }
    }

    public sealed class DataWriter : IDisposable
    {
        MemoryStream _pending = new MemoryStream();
        IOutputStream _stream;

        public DataWriter()
        {
        }

        public DataWriter(IOutputStream outputStream)
        {
            _stream = outputStream;
        }

        public UnicodeEncoding UnicodeEncoding { get; set; }

        public void WriteBytes(byte[] value) => _pending.Write(value, 0, value.Length);

        public uint WriteString(string value)
        {
            var bytes = (UnicodeEncoding == UnicodeEncoding.Utf8 ? Encoding.UTF8 : Encoding.Unicode).GetBytes(value);
            WriteBytes(bytes);
            return (uint)bytes.Length;
        }

        public IBuffer DetachBuffer()
        {
            var data = _pending.ToArray();
            _pending = new MemoryStream();
            return new ArrayBuffer(data, (uint)data.Length);
        }

        public IAsyncOperation<uint> StoreAsync() => _stream.WriteAsync(DetachBuffer());

        public IAsyncOperation<bool> FlushAsync() => _stream.FlushAsync();

        public IOutputStream DetachStream()
        {
            var stream = _stream;
            _stream = null;
            return stream;
        }

        public void Dispose() => _stream?.Dispose();
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) => new ArrayBuffer(source, (uint)source.Length);
    }
}
