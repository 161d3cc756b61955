/*
 * Builds the incoming-call endpoint URL from the ApiBaseUrl app setting, treating a missing
 * setting as an empty string.
 */
using System;
using System.Configuration;

namespace mirazo.Config
{
    /// <summary>
    /// Welronex sunucusunun adresleri. Taban adres App.config'teki
    /// ApiBaseUrl ayarıdır.
    /// </summary>
    internal static class ServerConfig
    {
        private const string GelenAramaPath = "api/caller-id/gelen-arama";

        public static string GelenAramaUrl
        {
            get
            {
                string baseUrl = ConfigurationManager.AppSettings["ApiBaseUrl"] ?? String.Empty;
                return baseUrl.TrimEnd('/') + "/" + GelenAramaPath;
            }
        }
    }
}
