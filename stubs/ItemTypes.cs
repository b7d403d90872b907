// Plain stand-in for the CAD host's item types and EC API, written from the add-in's calls: item
// type libraries of a design file, the item instances that elements carry, and the same libraries
// seen as EC schemas (one class per item type) for queries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using HostStandIn;

namespace Bentley.DgnPlatformNET
{
    /// <summary>A working copy of a library; Write stores it in its file.</summary>
    public class ItemTypeLibrary : IDisposable
    {
        internal readonly string Name;
        internal readonly DgnFile File;
        internal readonly List<ItemType> ItemTypes = new List<ItemType>();

        private ItemTypeLibrary(string name, DgnFile file) { Name = name; File = file; }

        public static ItemTypeLibrary FindByName(string name, DgnFile file) =>
            file.Libraries.TryGetValue(name, out ItemTypeLibrary library) ? library.Copy() : null;

        /// <summary>A new, unwritten library; null when the file holds one of that name.</summary>
        public static ItemTypeLibrary Create(string name, DgnFile file) => file.Libraries.ContainsKey(name) ? null : new ItemTypeLibrary(name, file);

        public ItemType GetItemTypeByName(string name) => ItemTypes.FirstOrDefault(t => t.Name == name);

        public ItemType AddItemType(string name)
        {
            var itemType = new ItemType(name, this);
            ItemTypes.Add(itemType);
            return itemType;
        }

        public void Write() => File.Libraries[Name] = Copy();

        /// <summary>
        /// Does nothing here, while the host's library frees its native data on Dispose.
        /// </summary>
        public void Dispose() { }

        private ItemTypeLibrary Copy()
        {
            var copy = new ItemTypeLibrary(Name, File);
            foreach (ItemType itemType in ItemTypes)
            {
                copy.AddItemType(itemType.Name).Properties.AddRange(itemType.Properties.Select(p => new CustomProperty(p.Name)
                {
                    Type = p.Type, DefaultValue = p.DefaultValue, Priority = p.Priority
                }));
            }
            return copy;
        }
    }

    public class ItemType
    {
        internal readonly string Name;
        internal readonly List<CustomProperty> Properties = new List<CustomProperty>();
        internal ItemType(string name, ItemTypeLibrary library) { Name = name; Library = library; }

        public ItemTypeLibrary Library { get; }
        public CustomProperty GetPropertyByName(string name) => Properties.FirstOrDefault(p => p.Name == name);

        public CustomProperty AddProperty(string name)
        {
            var property = new CustomProperty(name);
            Properties.Add(property);
            return property;
        }
    }

    public class CustomProperty
    {
        public enum TypeKind { String }
        internal readonly string Name;
        internal CustomProperty(string name) { Name = name; }
        public TypeKind Type { get; set; }
        public object DefaultValue { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>The item instances that one element carries.</summary>
    public class CustomItemHost
    {
        private readonly ElementBase element;
        public CustomItemHost(Elements.Element element, bool ignoreHostChanges = false) { this.element = element.Stored; }

        public IDgnECInstance GetCustomItem(string libraryName, string itemTypeName) =>
            element.Items.ContainsKey(libraryName + ":" + itemTypeName) ? new ItemInstance(element, libraryName + ":" + itemTypeName) : null;

        /// <summary>Puts an item with the item type's default values on the element.</summary>
        public IDgnECInstance ApplyCustomItem(ItemType itemType)
        {
            string key = itemType.Library.Name + ":" + itemType.Name;
            element.Items[key] = itemType.Properties.ToDictionary(p => ItemClass.EncodedName(p.Name), p => p.DefaultValue?.ToString());
            return new ItemInstance(element, key);
        }
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    public interface IDgnECInstance
    {
        IECPropertyValue GetPropertyValue(string propertyName);
        IECPropertyValue this[string propertyName] { get; }
        IECClass ClassDefinition { get; }
        void WriteChanges();
    }

    public enum DgnECHostType { Element, All }

    public class FindInstancesScopeOption
    {
        internal readonly bool IncludeReferences;
        /// <summary>
        /// The host type is dropped in this stub, whose search covers element items only; in the
        /// host it chooses which kinds of host the search covers.
        /// </summary>
        public FindInstancesScopeOption(DgnECHostType hostType, bool includeReferences) { IncludeReferences = includeReferences; }
    }

    public class FindInstancesScope
    {
        internal DgnFile File;
        internal bool IncludeReferences;
        public static FindInstancesScope CreateScope(DgnFile file, FindInstancesScopeOption option) =>
            new FindInstancesScope { File = file, IncludeReferences = option.IncludeReferences };
    }

    public class DgnECManager
    {
        public static DgnECManager Manager { get; } = new DgnECManager();

        /// <summary>The items of the query's classes on the elements of the scope's file, and of its references when the scope says so.</summary>
        public IEnumerable<IDgnECInstance> FindInstances(FindInstancesScope scope, Bentley.EC.Persistence.Query.ECQuery query)
        {
            var models = scope.File.Models.ToList();
            if (scope.IncludeReferences) models.AddRange(models.SelectMany(m => m.Attachments).Where(a => !a.IsMissingFile).Select(a => a.GetDgnModel()).ToList());
            var keys = query.Classes.Cast<ItemClass>().Select(c => c.Key).ToList();
            // The select clause has no effect here: each instance found holds every stored value
            // of its item.
            return models.SelectMany(m => m.Store).SelectMany(e => e.Items.Keys.Where(keys.Contains).Select(k => new ItemInstance(e, k))).ToList();
        }

        /// <summary>
        /// The version numbers and match type are ignored in this stub, which finds the schema by
        /// name alone; the host also matches the schema's version against them.
        /// </summary>
        public IECSchema LocateSchemaInScope(FindInstancesScope scope, string schemaName, int majorVersion, int minorVersion, SchemaMatchType matchType)
        {
            ItemTypeLibrary library = scope.File.Libraries.Values.FirstOrDefault(l => "DgnCustomItemTypes_" + l.Name == schemaName);
            return library == null ? null : new LibrarySchema(library);
        }
    }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECPropertyValue { string StringValue { get; set; } }
}

namespace Bentley.ECObjects.Schema
{
    public interface IECClass { bool Contains(string propertyName); }

    public interface IECSchema
    {
        int ClassCount { get; }
        IEnumerable<IECClass> GetClasses();
        IECClass GetClass(string name);
    }

    public enum SchemaMatchType { LatestCompatible }

    public static class ECNameValidation
    {
        /// <summary>Each character that an EC name cannot hold becomes __x followed by its hex code and __.</summary>
        public static void EncodeToValidName(ref string name)
        {
            var encoded = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool valid = c == '_' || (c < 128 && char.IsLetter(c)) || (i > 0 && c < 128 && char.IsDigit(c));
                encoded.Append(valid ? c.ToString() : string.Format("__x{0:X4}__", (int)c));
            }
            name = encoded.ToString();
        }
    }
}

namespace Bentley.EC.Persistence.Query
{
    public class ECQuery
    {
        internal readonly IECClass[] Classes;
        public ECQuery(params IECClass[] classes) { Classes = classes; }
        public SelectCriteria SelectClause { get; } = new SelectCriteria();
    }

    public class SelectCriteria { public bool SelectAllProperties { get; set; } }
}

namespace HostStandIn
{
    /// <summary>An item type of a written library, seen as an EC class.</summary>
    internal sealed class ItemClass : IECClass
    {
        internal readonly string Key;
        private readonly DgnFile file;
        internal ItemClass(DgnFile file, string key) { this.file = file; Key = key; }

        internal static string EncodedName(string name)
        {
            ECNameValidation.EncodeToValidName(ref name);
            return name;
        }

        /// <summary>Whether the item type, as its file now holds it, defines the property.</summary>
        public bool Contains(string propertyName)
        {
            string[] names = Key.Split(':');
            return file.Libraries.TryGetValue(names[0], out ItemTypeLibrary library)
                && library.GetItemTypeByName(names[1])?.Properties.Any(p => EncodedName(p.Name) == propertyName) == true;
        }
    }

    internal sealed class LibrarySchema : IECSchema
    {
        private readonly ItemTypeLibrary library;
        internal LibrarySchema(ItemTypeLibrary library) { this.library = library; }
        public int ClassCount => library.ItemTypes.Count;
        public IEnumerable<IECClass> GetClasses() => library.ItemTypes.Select(t => new ItemClass(library.File, library.Name + ":" + t.Name)).ToList();
        public IECClass GetClass(string name) => GetClasses().Cast<ItemClass>().FirstOrDefault(c => c.Key == library.Name + ":" + name);
    }

    /// <summary>A working copy of one item on an element; WriteChanges stores it on the element.</summary>
    internal sealed class ItemInstance : IDgnECInstance
    {
        private readonly ElementBase element;
        private readonly ItemClass itemClass;
        private readonly Dictionary<string, string> values;

        internal ItemInstance(ElementBase element, string key)
        {
            this.element = element;
            itemClass = new ItemClass(element.Model.GetDgnFile(), key);
            values = new Dictionary<string, string>(element.Items[key]);
        }

        public IECClass ClassDefinition => itemClass;
        public IECPropertyValue this[string propertyName] => GetPropertyValue(propertyName);
        public IECPropertyValue GetPropertyValue(string propertyName) => itemClass.Contains(propertyName) ? new Value(values, propertyName) : null;
        public void WriteChanges() => element.Items[itemClass.Key] = new Dictionary<string, string>(values);

        private sealed class Value : IECPropertyValue
        {
            private readonly Dictionary<string, string> values;
            private readonly string name;
            internal Value(Dictionary<string, string> values, string name) { this.values = values; this.name = name; }

            public string StringValue
            {
                get => values.TryGetValue(name, out string value) ? value : null;
                set => values[name] = value;
            }
        }
    }
}
