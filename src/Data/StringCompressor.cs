using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Packs text for the network: UTF-8, gzip, then Base64 so the result is a plain string again.
/// </summary>
public static class StringCompressor
{
    public static string CompressString(string text)
    {
        using (var output = new MemoryStream())
        {
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    public static string DecompressString(string compressedText)
    {
        using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(compressedText)), CompressionMode.Decompress))
        using (var reader = new StreamReader(input, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
