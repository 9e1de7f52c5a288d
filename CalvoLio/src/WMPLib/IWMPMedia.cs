using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WMPLib
{
    /// <summary>
    /// The Guid and DispId have to match the registered COM interface, or the call fails at
    /// runtime.
    /// </summary>
    [ComImport]
    [Guid("94D55E95-3FAC-11D3-B155-00C04F79FAA6")]
    [TypeIdentifier]
    public interface IWMPMedia
    {
        // The nine methods before duration (isIdentical to getMarkerName): duration is the tenth slot.
        void _VtblGap1_9();

        [DispId(757)]
        double duration
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(757)]
            get;
        }
    }
}
