/*
 * Wraps a pay item and derives the stripe and skip lengths of a dashed marking from it. The
 * constructor stores the pay item, builds a display string from its Id and Description, then
 * parses lengths. A description containing "solid" keeps both lengths at zero. Otherwise named
 * adhoc attributes are read first, and a "#/#" pattern in the description is tried only when both
 * come back near zero. The static lookup finds a list entry by its display string.
 */
using System;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using System.Collections.Generic;
using PlaceBlockGroup;
using System.Windows;

namespace PlaceBlockGroup
{

    public class Conduits
    {
        public Conduits() { }

        public Conduits(PayItem payitem)
        {
            ConduitPayItem = payitem;
            // Display text is the Id, a hyphen, then the Description; GetPavementMarkingFromName
            // matches on exactly this string.
            PayitemDisplay = payitem.attributes.Id + "-" + payitem.attributes.Description;
            ParsePayItem(payitem);
        }

        public string PayitemDisplay { get; set; }
        public PayItem ConduitPayItem { get; set; }
        public double StripeLength { get; set; }
        public double SkipLength { get; set; }

        /// <summary>
        /// Get the named stripe or skip length from the pay item's adhoc attributes.
        /// </summary>
        /// <param name="payitem"></param>
        private double GetLengthFromAdhocs(string name, PayItem payitem)
        {
            if (payitem.attributes.adhoc == null) return 0;
            if (payitem.attributes.adhoc.Length < 1) return 0;
            
            foreach (var pa in payitem.attributes.adhoc)
            {
                if (pa.Name.Replace("\"", "").ToLower() == name) return Convert.ToDouble(pa.Value.Replace("\"", ""));
            }       
            return 0;
        }

        private double GetLengthFromDescription(string name, PayItem payitem)
        {
            string pd = payitem.attributes.Description;

            // Matches one to three digits, a slash, then one to three digits, on word boundaries.
            // For "4/12" stripe is 4 and skip is 12. Only the first match in the description is
            // used.
            System.Text.RegularExpressions.Regex NumberMatch = new System.Text.RegularExpressions.Regex(@"\b(?<stripe>\d{1,3})\/(?<skip>\d{1,3})\b");
            System.Text.RegularExpressions.Match m = NumberMatch.Match(pd);
            if (!m.Success) { return 0; }
            if (m.Groups.Count > 1)
            { 
                // The group is looked up by name, so the caller passes "stripe" or "skip" to pick
                // a side of the slash.
                return Convert.ToDouble(m.Groups[name].Value);
            }

            return 0;
        }

        /// <summary>
        /// Parse the convention of strip and skip into hard content.The convention is: #/#.
        /// </summary>
        /// <param name="payitem"></param>
        private void ParsePayItem(PayItem payitem)
        {
            StripeLength = 0;
            SkipLength = 0;

            // Any description containing "solid", in any letter case, leaves both lengths at zero.
            if (payitem.attributes.Description.ToLower().Contains("solid")) return;

            //1st is the value length and 2nd is the skip length.
            StripeLength = GetLengthFromAdhocs("stripe", payitem);
            SkipLength = GetLengthFromAdhocs("skip", payitem);
            // The description is used only when neither adhoc gave a length above the tolerance.
            // If just one adhoc is set, the other stays zero.
            if (StripeLength < 0.00001 && SkipLength < 0.00001)
            {
                StripeLength = GetLengthFromDescription("stripe", payitem);
                SkipLength = GetLengthFromDescription("skip", payitem);
            }
        }

        public static Conduits GetPavementMarkingFromName(List<Conduits> markings, string name)
        {
            foreach (Conduits pm in markings)
            {
                // The comparison is exact and case-sensitive. The first match is returned, and
                // null when none matches.
                if (pm.PayitemDisplay.Equals(name))
                {
                    return pm;
                }
            }
            return null;
        }

    }

}
