/*
 * Fetches the JSON at clsGeneral.VersionUrl with a new HttpClient and deserializes it into
 * clsVersion; a failed request throws to the caller.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Natija
{
    public static class clsFunctions
    {
        public static async Task<clsVersion> ReadVersion()
        {
            using (var client = new HttpClient())
            {
                string json = await client.GetStringAsync(clsGeneral.VersionUrl);
                return JsonConvert.DeserializeObject<clsVersion>(json);
            }
        }
    }
}
