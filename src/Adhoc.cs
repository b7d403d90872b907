/*
 * Plain record of five string fields, serialized by Attributes as Adhoc items within an Adhocs
 * array.
 */
using System;
using System.Windows.Forms.VisualStyles;
using System.Xml.Serialization;

namespace PlaceBlockGroup
{
    public class Adhoc
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string sType { get; set; }
        public string Locked { get; set; }
        public string Value { get; set; }
    }
}
