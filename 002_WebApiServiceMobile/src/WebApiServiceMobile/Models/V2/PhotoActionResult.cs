/*
 * Pass-or-fail outcome of a photo action, with a message.
 */
namespace WebApiServiceMobile.Models.V2
{
    public class PhotoActionResult
    {
        public bool Successful { get; set; }
        public string Message { get; set; }
    }
}
