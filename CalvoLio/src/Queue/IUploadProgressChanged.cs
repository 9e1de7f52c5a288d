/*
 * Implementers notify subscribers of upload progress changes through one plain event.
 */
using System;

namespace CalvoLio.Queue
{
    public interface IUploadProgressChanged
    {
        event EventHandler OnProgressChanged;
    }
}
