// Stand-in for DR.Dlib, the maker's helper library, which is not published.
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DR
{
    /// <summary>
    /// This stub ignores sideBySide and always returns the one shared instance.
    /// </summary>
    public class Dlib
    {
        [DataContract]
        public class LocClass
        {
            [DataMember(Name = "city")]
            public string City { get; set; }

            [DataMember(Name = "region_code")]
            public string RegionCode { get; set; }

            [DataMember(Name = "country_code")]
            public string CountryCode { get; set; }
        }

        public static string GetPageContent(string url)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }

        // Asks a geo-IP service where this machine is; appSettings "LocationUrl" names it.
        public static LocClass getLocation()
        {
            string url = ConfigurationManager.AppSettings["LocationUrl"] ?? "https://ipapi.co/json/";
            using (MemoryStream json = new MemoryStream(Encoding.UTF8.GetBytes(GetPageContent(url))))
            {
                return (LocClass)new DataContractJsonSerializer(typeof(LocClass)).ReadObject(json);
            }
        }
    }
}
