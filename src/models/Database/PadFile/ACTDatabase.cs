using System.Xml.Serialization;

namespace act.web.api.models.Database.PadFile
{
    /// <summary>The .pad file of a database: the database's name and the host it is served from.</summary>
    [XmlRoot("pad")]
    public class ACTDatabase
    {
        [XmlAttribute("database")]
        public string Name { get; set; }

        [XmlAttribute("host")]
        public string Host { get; set; }
    }
}
