/*
 * Manages the ConduitIT item type in the Conduits item type library of the active file and the
 * conduit pay item data it holds on elements. Create makes sure the library and item type exist
 * with their string properties. Attach applies the item to an element and fills pay item number,
 * description, unit of measure and alignment from Program.conduit and AssocUtility, while
 * AttachAlignment only refreshes the alignment on elements already carrying the item. Each
 * property write is skipped when the property is missing, and exceptions in Attach, Create and
 * property setup are logged rather than thrown.
 */
using System;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

using Element = Bentley.Interop.MicroStationDGN.Element;
using DgnElement = Bentley.DgnPlatformNET.Elements.Element;

namespace PlaceBlockGroup
{
    public class ConduitPayItemItemTypes
    {
        /// <summary>
        /// Default name of PayItem ItemType
        /// </summary>
        private string PayItemName { get { return "ConduitIT"; } }
        private string Side { get; set; }
        /// <summary>
        /// Default name of Library
        /// </summary>
        private string LibraryName { get { return "Conduits"; } }
        /// <summary>
        /// Reads the program-wide conduit on each access, so Attach uses whichever conduit is
        /// current at the moment of the call.
        /// </summary>
        private Conduits conduit {  get { return Program.conduit; } }

        public bool AttachAlignment(Element element)
        {
            // The interop ID64 is converted to a DgnPlatformNET ElementId and looked up in the
            // active model only, so elements from references return false.
            long eltid64 = element.ID64;
            var elementId = new ElementId(ref eltid64);
            var elt = Program.ActiveDgnModel.FindElementById(elementId);
            if (elt == null) 
                return false;

            CustomItemHost customItemHost = new CustomItemHost(elt, false);
            IDgnECInstance gcItem = customItemHost.GetCustomItem(LibraryName, PayItemName);

            if (gcItem == null)
                return false;

            string attributename = "Alignment";
            ECNameValidation.EncodeToValidName(ref attributename);

            IECPropertyValue pv = gcItem.GetPropertyValue(attributename);
            if (pv != null)
            {
                pv.StringValue = AssocUtility.AssocAlignmentName;
                gcItem.WriteChanges();
            }

            // False means the element is not in the active model or lacks the conduit item; true
            // is returned even if the Alignment property is absent.
            return true;
        }

        /// <summary>
        /// Attaches the conduit pay item to an element
        /// </summary>
        /// <param name="elt">Element to attach the pay item to</param>
        public void Attach(DgnElement elt)
        {
            try
            {
                // With no current conduit there is no pay item data, so the element is left
                // without the item.
                if (conduit == null)
                    return;
                string payitemnumber = conduit.ConduitPayItem.attributes.Id;
                
                // A missing library or item type returns without changes, so the library and item
                // type must already exist, as Create ensures.
                using (ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile))
                {
                    ItemType itemType = library?.GetItemTypeByName(PayItemName);
                    if (itemType == null)
                        return;


                    CustomItemHost customItemHost = new CustomItemHost(elt, false);
                    IDgnECInstance gcItem = customItemHost.GetCustomItem(LibraryName, PayItemName);
                    // An existing item on the element is reused, so attaching twice updates values
                    // instead of adding a second instance.
                    if (gcItem == null)
                    {
                        gcItem = customItemHost.ApplyCustomItem(itemType);
                        if (gcItem == null)
                            return;
                    }                        
                    string attributename = "PayItemNumber";
                    ECNameValidation.EncodeToValidName(ref attributename);

                    IECPropertyValue pv = gcItem.GetPropertyValue(attributename);
                    if (pv != null)
                    {
                        pv.StringValue = payitemnumber;
                        gcItem.WriteChanges();
                    }

                    attributename = "PayItemDescription";
                    ECNameValidation.EncodeToValidName(ref attributename);

                    pv = gcItem.GetPropertyValue(attributename);
                    if (pv != null)
                    {
                        pv.StringValue = conduit.ConduitPayItem.attributes.Description;
                        gcItem.WriteChanges();
                    }

                    attributename = "UnitOfMeasure";
                    ECNameValidation.EncodeToValidName(ref attributename);

                    pv = gcItem.GetPropertyValue(attributename);
                    if (pv != null)
                    {
                        // Unit of measure is fixed at LF regardless of the conduit data.
                        pv.StringValue = "LF";
                        gcItem.WriteChanges();
                    }
                    attributename = "Alignment";
                    ECNameValidation.EncodeToValidName(ref attributename);

                    pv = gcItem.GetPropertyValue(attributename);
                    if (pv != null)
                    {
                        // Empty when association is off or the selected alignment no longer
                        // exists.
                        pv.StringValue = AssocUtility.AssocAlignmentName;
                        gcItem.WriteChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Creates PayItemProperties if they don't exist
        /// </summary>
        private void CreatePayItemProperties(ItemTypeLibrary library)
        {
            try
            {
                if(library == null)
                    return;

                ItemType itemType = library?.GetItemTypeByName(PayItemName);
                // For an existing item type only the Alignment property is ensured;
                // UpdateElementsWithNewProperty then sets Alignment to an empty string on every
                // active-model element carrying ConduitIT, whether or not the property was just
                // added.
                if(itemType != null)
                {
                    AssocUtility.CreateNewProperty(itemType, "Alignment");

                    // Update all them elements with the new properties
                    AssocUtility.UpdateElementsWithNewProperty(itemType, LibraryName, PayItemName, "Alignment");

                    return;
                }

                // Create New ItemType
                itemType = library?.AddItemType(PayItemName);
                if(itemType == null)
                {
                    Program.Log("ERROR CREATING ITEM TYPE AND PROPERTIES: " + PayItemName);
                    return;
                }
                
                // Create New Custom Properties for ItemType.                
                CustomProperty cstmprop = itemType.AddProperty("PayItemNumber");
                    cstmprop.Type = CustomProperty.TypeKind.String;
                    cstmprop.DefaultValue = "";

                CustomProperty cstmpropDesc = itemType.AddProperty("PayItemDescription");
                cstmpropDesc.Type = CustomProperty.TypeKind.String;
                cstmpropDesc.DefaultValue = "";

                CustomProperty cstmpropUOM = itemType.AddProperty("UnitOfMeasure");
                cstmpropUOM.Type = CustomProperty.TypeKind.String;
                cstmpropUOM.DefaultValue = "LF";
                
                CustomProperty cstmpropAssocAlignment = itemType.AddProperty("Alignment");
                cstmpropAssocAlignment.Type = CustomProperty.TypeKind.String;
                cstmpropAssocAlignment.DefaultValue = "";               

                // One write commits the new item type and all four properties to the file.
                library.Write();


            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }     

        }

        public bool Create()
        {
            try
            {
                string resultantMessage = string.Empty;
                using (ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile))
                {
                    // For an existing library, properties are ensured in place. Otherwise a new
                    // library is created, its message logged, and it is fetched again by name so
                    // the item type can be added.
                    if (library != null)
                    {
                        CreatePayItemProperties(library);
                        return true;
                    }
                    else if (ItemTypeHelpers.CreateNewLibrary(LibraryName, out resultantMessage))
                    {
                        Program.Log(resultantMessage);

                        using (var tmplibrary = ItemTypeHelpers.GetItemTypeLibraryByName(LibraryName))
                        {
                            if (tmplibrary != null)
                                CreatePayItemProperties(tmplibrary);
                        }
                    }
                }
                // False is returned only when an exception was caught; a failed library creation
                // still returns true.
                return true;

            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
            return false;
        }
    }
}
