using System.IO;
using System.Net;
using System.Text;

public static class Helpers
{
    /// <summary>The checkout's root: the folder that holds the solution.</summary>
    public static readonly string Root = find(Path.GetDirectoryName(typeof(Helpers).Assembly.Location));

    static string find(string dir) => File.Exists(Path.Combine(dir, "DataUploaderCyraVo.sln")) ? dir : find(Path.GetDirectoryName(dir));

    public static string Get(string url)
    {
        using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            return client.DownloadString(url);
    }
}
