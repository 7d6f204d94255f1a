// Stand-in for the ZipUtil plugin: unzips with System.IO.Compression, overwriting. Not the plugin's code.
using System.IO.Compression;

public static class ZipUtil
{
    public static void Unzip(string zipFilePath, string location)
    {
        ZipFile.ExtractToDirectory(zipFilePath, location, true);
    }
}
