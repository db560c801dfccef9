/*
 * A read-only wrapper. Each read call forwards to the inner stream, then works out the position as
 * a percentage of the inner stream's length. OnProgressChanged is raised only if that percentage
 * differs from the last one raised. Seeking and setting Position pass through, so progress can go
 * down as well as up. Writing and resizing throw NotSupportedException.
 */
using System;
using System.IO;

namespace Common.IO
{
    /// <summary>
    /// Reads through to another stream and tells, in whole percent of that stream's length, how
    /// far reading has got; each change of the percentage is reported once.
    /// </summary>
    public class ProgressStream : Stream
    {
        private readonly Stream _innerStream;

        /// <summary>
        /// -1 can never be a computed percentage, so the first read always reports.
        /// </summary>
        private int _lastReportedProgress = -1;

        public ProgressStream(Stream innerStream)
        {
            _innerStream = innerStream;
        }

        /// <summary>
        /// Raised inside the read call, before that call returns.
        /// </summary>
        public event Action<int>? OnProgressChanged;

        public override bool CanRead => _innerStream.CanRead;

        public override bool CanSeek => _innerStream.CanSeek;

        public override bool CanWrite => false;

        public override long Length => _innerStream.Length;

        public override long Position
        {
            get => _innerStream.Position;
            set => _innerStream.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = _innerStream.Read(buffer, offset, count);
            ReportProgress();
            return read;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var read = await _innerStream.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
            ReportProgress();
            return read;
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var read = await _innerStream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            ReportProgress();
            return read;
        }

        public override void Flush() => _innerStream.Flush();

        public override long Seek(long offset, SeekOrigin origin) => _innerStream.Seek(offset, origin);

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        private void ReportProgress()
        {
            // Length is read on every call, so the inner stream must support Length; a stream that
            // can't seek throws NotSupportedException here.
            var length = _innerStream.Length;
            // An empty stream counts as finished. Otherwise the result is truncated: 1,999 of
            // 4,000 bytes gives 49.
            var progress = length == 0 ? 100 : (int)(_innerStream.Position * 100 / length);
            if (progress != _lastReportedProgress)
            {
                _lastReportedProgress = progress;
                OnProgressChanged?.Invoke(progress);
            }
        }
    }
}
