/*
 * Upload provider that saves each multipart file under the name the client sent, reduced to a bare
 * file name.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace WebApiServiceMobile.Extensions
{
  public class CustomMultipartFormDataStreamProvider : MultipartFormDataStreamProvider
  {
    public CustomMultipartFormDataStreamProvider(string rootPath) : base(rootPath) { }
    public CustomMultipartFormDataStreamProvider(string rootPath, int bufferSize) : base(rootPath, bufferSize) { }
    public override string GetLocalFileName(HttpContentHeaders headers)
    {
      // A missing or blank Content-Disposition file name falls back to "NoName".
      var fileName = !string.IsNullOrWhiteSpace(headers.ContentDisposition.FileName) ? headers.ContentDisposition.FileName : "NoName";
      // Removes the quotes around the header value, and Path.GetFileName drops any directory part,
      // so "\"C:\\docs\\a&b.jpg\"" becomes "a&b.jpg".
      fileName = Path.GetFileName(fileName.Trim('"'));
      if (string.IsNullOrWhiteSpace(fileName))
        fileName = "NoName";
      // "a&b.jpg" is stored as "aandb.jpg".
      return fileName.Replace("&", "and");
    }
  }
}
