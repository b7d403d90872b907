/*
 * Manages an item type named by PayItemName, in the library named by LibraryName in the active DGN
 * file, and fills it on placed elements with pay item data. Create finds or makes the library. It
 * then either adds an Alignment property to an existing item type or builds the item type with
 * four string properties. Attach takes the pay item for this instance's cell position from
 * PayItemUtility and reads the unit of measure from Program.aecdb. It applies the item type if the
 * element lacks it, then writes description, unit, number and alignment. AttachAlignment rewrites
 * only the alignment on an element that already carries the item. Attach relies on Create having
 * run first.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.ECObjects.Schema;
using Bentley.Interop.MicroStationDGN;
using System;
using System.Linq;
using System.Windows;
using Bentley.ECObjects.Instance;

using Element = Bentley.Interop.MicroStationDGN.Element;
using DgnElement = Bentley.DgnPlatformNET.Elements.Element;

namespace PlaceBlockGroup
{
    public class PayItemItemTypes
    {
        public PayItemItemTypes()
        {
            CellPosition = CellJustification.CellPosition.Center;
        }

        public PayItemItemTypes(CellJustification.CellPosition cellPosition)
        {
            CellPosition = cellPosition;
        }
        /// <summary>
        /// Chooses which of PayItemUtility's three pay items Attach uses.
        /// </summary>
        private CellJustification.CellPosition CellPosition { get; set; }
        private PayItem PayItem { get; set; }

        public static string PayItemName { get { return "PCGIT"; } }
        public static string LibraryName { get { return "PavementMarkings"; } }

        /// <summary>
        /// Attach alignment information on to the payitem itemtype
        /// </summary>
        /// <param name="element"></param>
        public bool AttachAlignment(Element element)
        {
            // The interop element's 64-bit ID is turned into an ElementId to find the same element
            // in the DgnPlatform model.
            long id = element.ID64;
            ElementId eid = new ElementId(ref id);
            DgnElement itlElement = Program.ActiveDgnModel.FindElementById(eid);
            // Returns false when the element is not in the active model or has no instance of this
            // item type. A missing Alignment property still returns true, with nothing written.
            if (itlElement == null) { return false; }

            CustomItemHost itlHost = new CustomItemHost(itlElement);
            IDgnECInstance itlECInstance = itlHost.GetCustomItem(LibraryName, PayItemName);
            if (itlECInstance == null) { return false; }

            string propertyName = "Alignment";
            // EncodeToValidName may change the name in place into a valid EC property name, which
            // is the form GetPropertyValue is given.
            ECNameValidation.EncodeToValidName(ref propertyName);
            IECPropertyValue itlPropertyValue = itlECInstance.GetPropertyValue(propertyName);
            if (itlPropertyValue != null)
            {
                itlPropertyValue.StringValue = AssocUtility.AssocAlignmentName;
                itlECInstance.WriteChanges();
            }

            return true;
        }

        /// <summary>
        /// Create the shared payitem ECProperties.
        /// </summary>
        private void CreatePayItemProperties(ItemTypeLibrary library)
        {
            if (library == null) { return; }

            // Retreive ItemType
            ItemType itemType = library?.GetItemTypeByName(PayItemName);
            //if it exists add the alignment property to it
            if (itemType != null)
            {
                // An existing item type only gets the Alignment property, through AssocUtility.
                // The other three properties are left as they are.
                AssocUtility.CreateNewProperty(itemType, "Alignment");
                AssocUtility.UpdateElementsWithNewProperty(itemType, LibraryName, PayItemName, "Alignment");

            }
            //create payitem and attach to libray
            else
            {
                //create the payitem itemtype
                itemType = library?.AddItemType(PayItemName);
                if (itemType == null)
                {
                    // A failed AddItemType is logged and nothing is written to the library.
                    Program.Log("ERROR CREATING ITEM TYPE AND PROPERTIES: " + PayItemName);
                    return;
                }

                CustomProperty itemNumber = itemType.AddProperty("PayItemNumber");
                itemNumber.Type = CustomProperty.TypeKind.String;
                itemNumber.DefaultValue = "";
                itemNumber.Priority = 4;

                CustomProperty itemDesc = itemType.AddProperty("PayItemDescription");
                itemDesc.Type = CustomProperty.TypeKind.String;
                itemDesc.DefaultValue = "";
                itemDesc.Priority = 3;

                CustomProperty unitOfMeasure = itemType.AddProperty("UnitOfMeasure");
                unitOfMeasure.Type = CustomProperty.TypeKind.String;
                // UnitOfMeasure defaults to "SF"; the other three properties default to empty
                // strings.
                unitOfMeasure.DefaultValue = "SF";
                unitOfMeasure.Priority = 2;

                CustomProperty Alignment = itemType.AddProperty("Alignment");
                Alignment.Type = CustomProperty.TypeKind.String;
                Alignment.DefaultValue = "";
                Alignment.Priority = 1;
                // The library is written once, after all four properties are added.
                library.Write();

                return;
            }
        }

        /// <summary>
        /// Create the shared payitem itemtype and attach the ecproperties to it.
        /// </summary>
        public bool Create()
        {
            try
            {
                string message = string.Empty;
                // The using block disposes the found library. When no library is found this is
                // null, so a new one is created by name and opened separately below.
                using (ItemTypeLibrary library = Bentley.DgnPlatformNET.ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile))
                {
                    //if exists fill properties
                    if (library != null)
                    {
                        CreatePayItemProperties(library);
                        // An existing library returns true right away, even if
                        // CreatePayItemProperties only logged a failure.
                        return true;
                    }

                    // If library creation fails, Create still returns true; only an exception
                    // gives false.
                    if (ItemTypeHelpers.CreateNewLibrary(LibraryName, out message))
                    {
                        Program.Log(message);
                        using (ItemTypeLibrary newLibrary = ItemTypeHelpers.GetItemTypeLibraryByName(LibraryName))
                        {
                            if (newLibrary != null)//successful creation
                            {
                                CreatePayItemProperties(newLibrary);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e) { Program.LogEx(e); }

            return false;
        }

        private string GetUnitOfMeasureFromAECMerge(string payitemnumber)
        {
            // Takes the unit of the first pay item in Program.aecdb whose ID equals payitemnumber
            // exactly.
            return Program.aecdb.payItems.FirstOrDefault(pitem => pitem.payItemID.ID == payitemnumber).unitOfMeasure.units;
        }

        private bool CaptureNonStandardName(ref string nam)
        {
            if (nam.Trim().Length == 2)
            {
                Program.Log("Non-standard unit of measure name: " + nam);
                return true;
            }
            return false;
        }

        public void Attach(Element element)
        {
            // A null pay item for this position means there is nothing to attach, and the element
            // is left unchanged.
            PayItem = PayItemUtility.GetPayItem(CellPosition);
            if (PayItem == null) { return; }

            try
            {
                long id = element.ID64;
                ElementId eid = new ElementId(ref id);
                DgnElement itlElement = Program.ActiveDgnModel.FindElementById(eid);

                // Number and description come from the pay item's attributes; the unit comes from
                // aecdb instead.
                string payItemNumber = PayItem.attributes.Id;
                //need to get it from AecDb to check for nullvalue
                string unitOfMeasure = GetUnitOfMeasureFromAECMerge(payItemNumber);

                // Attach does not create the library or the item type. If the item type is
                // missing, it returns with no change and no log.
                ItemTypeLibrary library = ItemTypeLibrary.FindByName(LibraryName, Program.ActiveDgnFile);
                ItemType itemType = library?.GetItemTypeByName(PayItemName);
                //test for itemtypename
                if (itemType == null)
                {
                    return;
                }

                //get or apply ecstructure
                CustomItemHost itlHost = new CustomItemHost(itlElement);
                IDgnECInstance itlECInstance = itlHost.GetCustomItem(LibraryName, PayItemName);
                // An element that already has the item keeps its instance and has its values
                // overwritten; otherwise the item type is applied first.
                if (itlECInstance == null) { itlECInstance = itlHost.ApplyCustomItem(itemType); }
                if (itlECInstance == null) { return; }

                string propertyName;
                IECPropertyValue itlPropertyValue;
                propertyName = "PayItemDescription";
                ECNameValidation.EncodeToValidName(ref propertyName);
                // Each property is set and committed on its own. A property missing from the
                // instance is skipped without error.
                itlPropertyValue = itlECInstance.GetPropertyValue(propertyName);
                if (itlPropertyValue != null)
                {
                    itlPropertyValue.StringValue = PayItem.attributes.Description;
                    itlECInstance.WriteChanges();
                }

                propertyName = "UnitOfMeasure";
                ECNameValidation.EncodeToValidName(ref propertyName);
                itlPropertyValue = itlECInstance.GetPropertyValue(propertyName);
                if (itlPropertyValue != null)
                {
                    itlPropertyValue.StringValue = unitOfMeasure;
                    itlECInstance.WriteChanges();
                }

                propertyName = "PayItemNumber";
                ECNameValidation.EncodeToValidName(ref propertyName);
                itlPropertyValue = itlECInstance.GetPropertyValue(propertyName);
                if (itlPropertyValue != null)
                {
                    itlPropertyValue.StringValue = payItemNumber;
                    itlECInstance.WriteChanges();
                }

                propertyName = "Alignment";
                ECNameValidation.EncodeToValidName(ref propertyName);
                itlPropertyValue = itlECInstance.GetPropertyValue(propertyName);
                if (itlPropertyValue != null)
                {
                    // The alignment name is read from AssocUtility.AssocAlignmentName at the time
                    // of the call.
                    itlPropertyValue.StringValue = AssocUtility.AssocAlignmentName;
                    itlECInstance.WriteChanges();
                }
            }
            catch (Exception e) { Program.LogEx(e); }
        }
    }
}
