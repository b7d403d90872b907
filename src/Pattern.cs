/*
 * Holds the settings for placing blocks upstream, at center and downstream: block, offset, and for
 * the two sides also spacing, placement and a checked flag. It saves or loads these as XML through
 * file dialogs. Save serializes this instance to the chosen file, and Open deserializes a new
 * instance. Both catch any exception and log it through Program.LogEx. Save then reports false and
 * Open returns null, and cancelling the dialog gives the same results.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using PlaceBlockGroup;

namespace PlaceBlockGroup
{
    /// <summary>
    /// XmlSerializer writes every public read/write property under a root element named Pattern,
    /// and Open reads the same shape back.
    /// </summary>
    [XmlRoot("Pattern")]
    [Serializable]
    public class Pattern
    {
        public Block UpstreamBlock { get; set; }
        public bool UpstreamChecked { get; set; }
        public double UpstreamOffset { get; set; }
        public double UpstreamSpacing { get; set; }
        public string UpstreamPlacement { get; set; }
        public Block CenterBlock { get; set; }
        public double CenterOffset { get; set; }
        public Block DownstreamBlock { get; set; }
        public bool DownstreamChecked { get; set; }
        public double DownstreamOffset { get; set; }
        public double DownstreamSpacing { get; set; }
        public string DownstreamPlacement { get; set; }

        public bool Save()
        {
            try
            {
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.Filter = "xml files (*.xml)|*.xml";
                fileDialog.RestoreDirectory = true;
                // Only OK writes the file; any other dialog result falls through to return false.
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    // StreamWriter overwrites an existing file at the chosen path.
                    using (StreamWriter sw = new StreamWriter(fileDialog.FileName))
                    {
                        XmlSerializer serializerObj = new XmlSerializer(typeof(Pattern));
                        serializerObj.Serialize(sw, this);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Program.LogEx(e);
            }
            return false;
        }

        public static Pattern Open()
        {
            try
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    FileInfo fileInfo = new FileInfo(fileDialog.FileName);
                    // Deserialize throws on XML that does not match Pattern. That exception is
                    // caught below and null is returned.
                    if (fileInfo.Exists)
                    {
                        using (TextReader textReader = new StreamReader(fileDialog.FileName))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(Pattern));
                            return (Pattern)serializer.Deserialize(textReader);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Program.LogEx(e);
            }
            return null;
        }
    }
}
