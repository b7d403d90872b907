/*
 * Maps a PayitemDatabase XML document: a root of repeated Category elements, each nesting further
 * categories and PayItem elements, with titles, icons and descriptions read as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
    [Serializable]
    [XmlRoot("PayitemDatabase")]
    public class PayitemDatabase
    {
        [XmlElement("Category")]
        public List<Category> Categories { get; set; }
    }

    public class Category
    {
        [XmlAttribute]
        public string Title { get; set; }
        [XmlAttribute]
        public string Icon { get; set; }
        [XmlAttribute]
        public string Description { get; set; }
        /// <summary>
        /// Reuses the Category element name, so categories can nest to any depth.
        /// </summary>
        [XmlElement("Category")]
        public List<Category> Categories { get; set; }
        [XmlElement("PayItem")]
        public List<PayItem> PayItems { get; set; }
    }
    public class PayItem
    {
        [XmlAttribute]
        public string Icon { get; set; }
        /// <summary>
        /// Holds the pay item's detail fields as a child Attributes element.
        /// </summary>
        [XmlElement("Attributes")]
        public Attributes attributes { get; set; }
    }
}
