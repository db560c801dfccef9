/*
 * Pairs a script file name with a delegate that supplies the script's content as a stream on
 * demand.
 */
using System;
using System.IO;

namespace Daldario.Viis.Hypervisors.Kvm.Scripts
{
    public class KvmScript
    {
        private readonly Func<Stream> _openContentStream;
        
        public string FileName { get; }

        public KvmScript(string fileName, Func<Stream> openContentStream)
        {
            FileName = fileName;
            _openContentStream = openContentStream;
        }

        public Stream OpenContentStream()
        {
            // Invokes the delegate anew on every call; this class caches no stream.
            return _openContentStream.Invoke();
        }
    }
}
