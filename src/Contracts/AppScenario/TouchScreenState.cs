/*
 * XML form of the touch screen switch, carried as contract data: a TouchScreenState root, no
 * namespace, one Switch element.
 */
using System.Xml.Serialization;

namespace Evritra.Modern.Contracts.AppScenario
{
    [XmlRoot("TouchScreenState", Namespace = "", IsNullable = false)]
    public class TouchScreenState
    {
        /// <summary>
        /// "On" or "Off".
        /// </summary>
        [XmlElement("Switch")]
        public string Switch { get; set; }
    }
}
