namespace Velretra.MireZo.Model.Upload
{
    /// <summary>
    /// Bytes sent so far out of the whole.
    /// </summary>
    public class UploadProgress
    {
        public long Current { get; }
        public long Max { get; }

        public UploadProgress(long current, long max)
        {
            Current = current;
            Max = max;
        }
    }
}
