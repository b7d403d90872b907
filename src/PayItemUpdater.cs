/*
 * Replaces one property value with another across item type instances in the active DGN file. The
 * public Update runs the same replacement for three item type libraries in turn. For each library,
 * the name is turned into its EC schema name and the schema is located in the active file. All its
 * classes become the search set, and an EC query finds the element-hosted instances of those
 * classes without references. Instances whose class has the property and whose string value equals
 * the old value get the new value and are written one at a time.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects.Schema;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Session = Bentley.MstnPlatformNET.Session;
using Bentley.EC.Persistence.Query;

namespace PlaceBlockGroup
{
    public static class PayItemUpdater
    {
        public static void Update(string propertyName, string oldValue, string newValue)
        {
            // The libraries are handled one after another and independently. A schema that cannot
            // be located gives an empty class list for that library, and a warning is shown.
            Update("PavementMarkings", propertyName, oldValue, newValue);
            Update("SignITL", propertyName, oldValue, newValue);
            Update("Conduits", propertyName, oldValue, newValue);
        }

        /// <summary>
        /// Updates any elements that are using the specified property name and value.
        /// </summary>
        /// <param name="schemaName">Item type library name</param>
        /// <param name="propertyName">Property to update</param>
        /// <param name="oldValue">Value to replace</param>
        /// <param name="newValue">Replacement value</param>
        private static void Update(string schemaName, string propertyName, string oldValue, string newValue)
        {
            var instances = GetInstances(schemaName);

            foreach (var instance in instances)
            {
                // check it has the correct property
                if (instance.ClassDefinition.Contains(propertyName) && instance[propertyName].StringValue == oldValue)
                {
                    instance[propertyName].StringValue = newValue;
                    // Each instance is committed right after its change.
                    instance.WriteChanges();
                }
            }
        }

        private static IECClass[] GetSearchClasses(string schemaName)
        {
            List<IECClass> listClassesToSearch = new List<IECClass>();
            IECSchema schema = PayItemUpdater.GetItemTypeSchema(schemaName);
            if (schema == null)
                return listClassesToSearch.ToArray();

            int nClasses = schema.ClassCount;
            // An existing schema with no classes yields an empty array, the same as a missing
            // schema.
            if (0 != nClasses)    // the schema might exist but have no classes
            {
                foreach (IECClass eachClass in schema.GetClasses())
                {
                    listClassesToSearch.Add(eachClass);
                }
            }

            return listClassesToSearch.ToArray();   // if none found, will be an empty array
        }

        private static IQueryable<IDgnECInstance> GetInstances(string schemaName)
        {
            bool includeReferences = true;
            // includeReferences is true, so its negation passes false: only the active file is
            // searched, not attached references.
            return GetInstances(GetSearchClasses(schemaName), schemaName, !includeReferences);
        }

        private static IQueryable<IDgnECInstance> GetInstances(IECClass[] classes, string schemaName, bool includeReferences)
        {
            ECQuery selectAllQuery = new ECQuery(classes);
            selectAllQuery.SelectClause.SelectAllProperties = true;
            DgnECManager manager = DgnECManager.Manager;
            // Only instances hosted on elements are searched.
            FindInstancesScopeOption option = new FindInstancesScopeOption(DgnECHostType.Element, includeReferences);
            FindInstancesScope scope = FindInstancesScope.CreateScope(Session.Instance.GetActiveDgnFile(), option);
            IEnumerable<IDgnECInstance> instancesEnumerable = manager.FindInstances(scope, selectAllQuery);
            IQueryable<IDgnECInstance> instances = instancesEnumerable.AsQueryable();
            return instances;
        }

        /// <summary>
        /// Searches one named class of a schema instead of all its classes, also without
        /// references.
        /// </summary>
        private static IQueryable<IDgnECInstance> GetInstances(string schemaName, string className)
        {
            return GetInstances(GetItemTypeSchema(schemaName).GetClass(className), false);
        }

        private static IQueryable<IDgnECInstance> GetInstances(IECClass ecClass, bool includeReferences)
        {
            ECQuery selectAllQuery = new ECQuery(ecClass);
            selectAllQuery.SelectClause.SelectAllProperties = true;
            DgnECManager manager = DgnECManager.Manager;
            FindInstancesScopeOption option = new FindInstancesScopeOption(DgnECHostType.Element, includeReferences);
            FindInstancesScope scope = FindInstancesScope.CreateScope(Session.Instance.GetActiveDgnFile(), option);
            IEnumerable<IDgnECInstance> instancesEnumerable = manager.FindInstances(scope, selectAllQuery);
            IQueryable<IDgnECInstance> instances = instancesEnumerable.AsQueryable();
            return instances;
        }

        private static string ComposeItemTypeSchemaName(string name)
        {
            StringBuilder bldr = new StringBuilder();
            // For "SignITL" this gives "DgnCustomItemTypes_SignITL", the name GetItemTypeSchema
            // then looks up.
            bldr.AppendFormat("DgnCustomItemTypes_{0}", name);
            return bldr.ToString();
        }

        private static IECSchema GetItemTypeSchema(string schemaName)
        {
            string schemaIdName = PayItemUpdater.ComposeItemTypeSchemaName(schemaName);

            StringBuilder bldr = new StringBuilder();

            bool includeReferences = true;

            DgnECHostType anyECHostType = DgnECHostType.All;
            FindInstancesScope scope = FindInstancesScope.CreateScope(Session.Instance.GetActiveDgnFile(), new FindInstancesScopeOption(anyECHostType, !includeReferences));
            // Asks for version 1.0 with LatestCompatible matching, across every host type in the
            // active file and without references.
            IECSchema schema = DgnECManager.Manager.LocateSchemaInScope(scope, schemaIdName, 1, 0, SchemaMatchType.LatestCompatible);
            // Every lookup reports to the message center: a warning balloon when the schema is
            // missing, and an information message with no alert when it is found.
            if (null == schema)
            {
                bldr.AppendFormat("GetSchema: LocateSchemaInScope failed for schema name '{0}'", schemaIdName);
                NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Warning, bldr.ToString(), bldr.ToString(), NotifyTextAttributes.None, OutputMessageAlert.Balloon));
            }
            else
            {
                bldr.AppendFormat("GetSchema: found '{0}'", schemaIdName);
                NotificationManager.OutputMessage(new NotifyMessageDetails(OutputMessagePriority.Information, bldr.ToString(), bldr.ToString(), NotifyTextAttributes.None, OutputMessageAlert.None));
            }

            return schema;
        }
    }
}
