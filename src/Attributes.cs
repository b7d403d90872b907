/*
 * Holds a pay item's descriptive fields as strings, all read and written by XmlSerializer through
 * PayItem's Attributes element.
 */
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
    public class Attributes
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Layer { get; set; }
        public string Block { get; set; }
        public string BlockScale { get; set; }
        public string BlockLibrary { get; set; }
        public string ComputeMethod { get; set; }
        public string ComputeMethodType { get; set; }
        public string Design { get; set; }
        /// <summary>
        /// Serialized as an Adhocs wrapper element containing one Adhoc child per array entry.
        /// </summary>
        [XmlArrayItem("Adhoc")]
        [XmlArray("Adhocs")]
        public Adhoc[] adhoc { get; set; }
        public string QuantityFactor { get; set; }
    }
}
