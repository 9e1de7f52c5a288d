/*
 * Carries per-account upload limits. The Constants helpers read each field and fall back to
 * defaults when a field is null, and for some fields when it is empty or not positive.
 */
namespace CalvoLio.Library.Data
{
    public class SmugUploadLimits
    {
        public long ImageMaxSize;
        public string ImageFileTypes;
        public long RawMaxSize;
        public string AcceptedRawFileTypes;
        public string AdditionalRawFileTypes;
        public string AcceptedSidecarFileTypes;
        public string AdditionalSidecarFileTypes;
        public long VideoMaxSize;
        public long VideoMaxDuration;
        public string VideoFileTypes;
    }
}
