namespace Natija
{
    public static class clsGeneral
    {
        public static string AppUri;
        public static string DevUri;
        // Where ReadVersion finds the version file.
        public static string VersionUrl = "http://localhost:8000/version.json";
        public static clsVersion versionDetails;
    }

    public class clsVersion
    {
        // Empty or missing while this version is still supported.
        public string NewUrl { get; set; }
    }
}
