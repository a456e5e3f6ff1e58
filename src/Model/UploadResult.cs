/*
 * The outcome of one upload: the URL to copy and the URL to open.
 */
namespace Velretra.MireZo.Model
{
    public class UploadResult
    {
        public ImageUrl ImageUrl { get; set; }
    }

    public class ImageUrl
    {
        public string UrlForClipboard { get; set; }
        public string UrlForBrowser { get; set; }
    }
}
