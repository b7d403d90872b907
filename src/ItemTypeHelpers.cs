using Bentley.DgnPlatformNET;

namespace PlaceBlockGroup
{
    /// <summary>
    /// Creates and finds item type libraries in the active file.
    /// </summary>
    public static class ItemTypeHelpers
    {
        /// <summary>
        /// Writes a new, empty library into the active file. Returns false, with the reason in
        /// message, when the file already holds a library of that name.
        /// </summary>
        public static bool CreateNewLibrary(string name, out string message)
        {
            using (ItemTypeLibrary library = ItemTypeLibrary.Create(name, Program.ActiveDgnFile))
            {
                if (library == null)
                {
                    message = "ITEM TYPE LIBRARY " + name + " ALREADY EXISTS";
                    return false;
                }
                library.Write();
            }
            message = "CREATED ITEM TYPE LIBRARY " + name;
            return true;
        }

        public static ItemTypeLibrary GetItemTypeLibraryByName(string name)
        {
            return ItemTypeLibrary.FindByName(name, Program.ActiveDgnFile);
        }
    }
}
