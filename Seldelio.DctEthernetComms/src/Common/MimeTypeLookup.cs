using System.Web;

namespace Seldelio.DctEthernetComms.Common
{
    /// <summary>
    /// The content type a file is sent with, from its name.
    /// </summary>
    public static class MimeTypeLookup
    {
        public static string GetMimeTypeFromFileName(string fileName)
        {
            return MimeMapping.GetMimeMapping(fileName);
        }
    }
}
