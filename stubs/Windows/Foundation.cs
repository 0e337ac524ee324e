// Stand-in for the Windows Runtime base types the app calls: an awaitable asynchronous operation,
// byte buffers and a reader over them.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    /// <summary>
    /// Awaited directly, or turned into a Task with AsTask.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
        TaskAwaiter<TResult> GetAwaiter();
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;

        private AsyncOperation(Task<TResult> task)
        {
            this.task = task;
        }

        public static IAsyncOperation<TResult> FromResult(TResult result)
        {
            return new AsyncOperation<TResult>(Task.FromResult(result));
        }

        public Task<TResult> AsTask()
        {
            return task;
        }

        public TaskAwaiter<TResult> GetAwaiter()
        {
            return task.GetAwaiter();
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class Buffer : IBuffer
    {
        public Buffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public uint Length
        {
            get { return (uint)Bytes.Length; }
        }
    }

    /// <summary>
    /// Reads a buffer's bytes in order from its start.
    /// </summary>
    public sealed class DataReader : IDisposable
    {
        private readonly byte[] bytes;
        private int position;

        private DataReader(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(((Buffer)buffer).Bytes);
        }

        /// <summary>
        /// Fills the whole array; throws when fewer bytes are left.
        /// </summary>
        public void ReadBytes(byte[] value)
        {
            if (value.Length > bytes.Length - position)
            {
                throw new InvalidOperationException("The buffer has fewer bytes left than asked for.");
            }

            Array.Copy(bytes, position, value, 0, value.Length);
            position += value.Length;
        }

        public void Dispose()
        {
        }
    }
}
