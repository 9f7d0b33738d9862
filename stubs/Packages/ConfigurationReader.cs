// Stand-in for the JwtAuthForWebAPI package (not served): reads the base64 symmetric key of the
// <JwtAuthForWebAPI SymmetricKey="..."/> section of the application's configuration.
using System.Configuration;

namespace JwtAuthForWebAPI
{
    public class JwtAuthForWebApiConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("SymmetricKey")]
        public string SymmetricKey => (string)this["SymmetricKey"];
    }

    public class ConfigurationReader
    {
        public string SymmetricKey =>
            ((JwtAuthForWebApiConfigurationSection)ConfigurationManager.GetSection("JwtAuthForWebAPI"))?.SymmetricKey;
    }
}
