using System;

namespace WebApiServiceMobile.Models.V2
{
    /// <summary>
    /// An image of the portal as listed to the client; Size is in KB.
    /// </summary>
    public class PhotoViewModel
    {
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public long Size { get; set; }
    }
}
