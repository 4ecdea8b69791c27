/*
 * Checks uploaded file names against a set of image extensions and renames a file within its own
 * folder.
 */
using System;
using System.Net.Http;
using FluorineFx;

[RemotingService]
public static class FileAdapter
{
    public static Boolean IsValidImage(MultipartFileData file)
    {
        // The match is case-sensitive, so "photo.JPG" is rejected.
        string[] extensions = new string[] { ".xbm", ".tif", ".pjp", ".apng", ".svgz", ".jpg", ".jpeg", ".ico", ".tiff", ".gif", ".svg", ".jfif", ".webp", ".png", ".bmp", ".pjpeg", ".avif" };

        foreach (string extension in extensions)
            if (file.LocalFileName.EndsWith(extension))
                return true;    

        return false;
    }

    public static void CopyImage(string fileFrom, string name)
    {
        string newFile = fileFrom.Replace(fileFrom.Substring(fileFrom.LastIndexOf('\\') + 1), name);

        if (string.Equals(newFile, fileFrom, StringComparison.Ordinal))
            return;

        if (System.IO.File.Exists(newFile))
            System.IO.File.Delete(newFile);

        System.IO.File.Move(fileFrom, newFile);
    }

}
