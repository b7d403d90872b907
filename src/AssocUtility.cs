/*
 * Helpers for the Alignment property on pay-item item types: reading the current associated
 * alignment name from user settings, adding a string property to an item type, and resetting that
 * property on elements that carry the item.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace PlaceBlockGroup
{
    public static class AssocUtility
    {
        /// <summary>
        /// Retuns AlignmentName if AssocAlignment, else empty string
        /// </summary>
        public static string AssocAlignmentName
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.userSelectedAlignment))
                    return string.Empty;
                if (!Properties.Settings.Default.userAssocAlignment)
                {
                    return string.Empty;
                }

                // A stored name that no longer matches any alignment is cleared from the settings,
                // so later reads return empty at the first check without searching the attachments
                // again.
                if (!AlignmentUtility.AlignmentExists(Properties.Settings.Default.userSelectedAlignment))
                {
                    Properties.Settings.Default.userSelectedAlignment = string.Empty;
                    return string.Empty;
                }
                else
                {
                    return Properties.Settings.Default.userSelectedAlignment;
                }
            }
        }
        
        /// <summary>
        /// Add Property to ItemType
        /// </summary>
        public static void CreateNewProperty(ItemType itemType, string propertyName)
        {
            // Adding is skipped when a property of that name exists, so repeated calls add nothing
            // and write the library only when a property was added.
            if (itemType.GetPropertyByName(propertyName) != null)
                return;

            // If Not Found, Create
            CustomProperty cstmprop = itemType.AddProperty(propertyName);
            cstmprop.Type = CustomProperty.TypeKind.String;
            cstmprop.DefaultValue = "";

            itemType.Library.Write();
        }

        /// <summary>
        /// Update All elements with CustomItemHost with new property value
        /// </summary>
        public static void UpdateElementsWithNewProperty(ItemType itemType, string LibraryName, string PayItemName, string propertyName)
        {
            if (itemType == null)
                return;
            if (itemType.GetPropertyByName(propertyName) == null)
                return;
            // Every graphic element of the active model is visited; only those carrying the named
            // item and having the property get it set to an empty string, each written back at
            // once.
            foreach (var elt in Program.ActiveDgnModel.GetGraphicElements())
            {
                CustomItemHost customItemHost = new CustomItemHost(elt, false);
                IDgnECInstance gcItem = customItemHost.GetCustomItem(LibraryName, PayItemName);

                if (gcItem != null)
                {
                    // The property name is encoded to its EC-valid form before lookup, since item
                    // property names may hold characters not allowed in EC names.
                    ECNameValidation.EncodeToValidName(ref propertyName);
                    IECPropertyValue pv = gcItem.GetPropertyValue(propertyName);
                    if (pv != null)
                    {
                        pv.StringValue = "";
                        gcItem.WriteChanges();
                    }
                }
            }
        }
    }
}
