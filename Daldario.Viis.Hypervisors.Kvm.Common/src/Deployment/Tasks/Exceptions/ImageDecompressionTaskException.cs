/*
 * Exception for a failed image decompression; NoSpaceLeft is true when the message contains 'no
 * space left' in any letter case.
 */
using System;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks.Exceptions;

public class ImageDecompressionTaskException : Exception
{
    public ImageDecompressionTaskException(string message) : base(message)
    {
        if (!message.IsEmpty())
        {
            NoSpaceLeft = message.ToLowerInvariant().Contains("no space left");
        }
    }

    public bool NoSpaceLeft { get; }
}
