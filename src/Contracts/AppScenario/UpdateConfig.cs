using System.Xml.Serialization;

namespace Evritra.Modern.Contracts.AppScenario
{
    /// <summary>
    /// Update-Config acts only when Path equals the agent's Valid_File path, ignoring case.
    /// </summary>
    [XmlRoot("UpdateConfig", Namespace = "", IsNullable = false)]
    public class UpdateConfig
    {
        /// <summary>
        /// The config file to update (Update-Config), or the endpoint key of a Dolby file (Update-Dolby).
        /// </summary>
        [XmlElement("Path")]
        public string Path { get; set; }
    }
}
