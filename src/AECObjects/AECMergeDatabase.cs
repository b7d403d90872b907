using System.Collections.Generic;

namespace PlaceBlockGroup.AECObjects
{
    /// <summary>
    /// The asset database read from AECMERGE.XML: each pay item with its unit of measure.
    /// </summary>
    public class AECMergeDatabase
    {
        public List<AECPayItem> payItems { get; set; }
    }

    public class AECPayItem
    {
        public AECPayItemID payItemID { get; set; }
        public AECUnitOfMeasure unitOfMeasure { get; set; }
    }

    public class AECPayItemID
    {
        public string ID { get; set; }
    }

    public class AECUnitOfMeasure
    {
        public string units { get; set; }
    }
}
