// The stand-in host's own cell library format, plain XML, since the host's cell files cannot be
// read without the host. Coordinates are "x,y" pairs relative to the cell's origin:
//   <CellLibrary>
//     <Cell Name="SIGN">
//       <Line Points="0,0 1,0 1,1" />               a line or line string
//       <Shape Points="0,0 2,0 2,2" Hole="false" /> a closed shape, solid or a hole
//       <Text Text="" Fields="1" Origin="0,1" />    text with its data entry regions
//       <Cell Name="INNER"> ... </Cell>             a nested cell
//     </Cell>
//   </CellLibrary>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Bentley.Interop.MicroStationDGN;

namespace HostStandIn
{
    internal static class CellLibrary
    {
        internal static Dictionary<string, CellImpl> Read(string fileName) =>
            XDocument.Load(fileName).Root.Elements("Cell").Select(Cell).ToDictionary(c => c.Name);

        private static CellImpl Cell(XElement definition)
        {
            var cell = new CellImpl { Name = (string)definition.Attribute("Name") };
            cell.Children = definition.Elements().Select(Child).ToList();
            cell.Children.ForEach(c => c.Parent = cell);
            return cell;
        }

        private static ElementBase Child(XElement definition)
        {
            switch (definition.Name.LocalName)
            {
                case "Line": return new LineImpl(Points((string)definition.Attribute("Points")));
                case "Shape":
                    List<Point3d> vertices = Points((string)definition.Attribute("Points"));
                    vertices.Add(vertices[0]);
                    return new ComplexShapeImpl { Vertices = vertices, Hole = (bool?)definition.Attribute("Hole") ?? false };
                case "Text":
                    return new TextImpl
                    {
                        Value = (string)definition.Attribute("Text") ?? string.Empty,
                        Fields = new string[(int?)definition.Attribute("Fields") ?? 0],
                        Origin = Points((string)definition.Attribute("Origin") ?? "0,0")[0]
                    };
                case "Cell": return Cell(definition);
                default: throw new FormatException("Unknown cell library element " + definition.Name + ".");
            }
        }

        private static List<Point3d> Points(string points) =>
            points.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(','))
                .Select(c => Geo.P(double.Parse(c[0], CultureInfo.InvariantCulture), double.Parse(c[1], CultureInfo.InvariantCulture))).ToList();
    }
}
