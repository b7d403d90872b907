using Bentley.DgnPlatformNET;
using System;
using System.Collections.Generic;

namespace PlaceBlockGroup
{

    public class DesignModelUtility
    {
        /// <summary>
        /// performs an action on every reference attachment in the active dgn model
        /// </summary>
        /// <param name="onDgnAttachment"> action, most useful in a lambda expression</param>
        private static void ForEachDgnAttachmentInActiveDgnModel(Action<DgnAttachment> onDgnAttachment)
        {
            foreach (var attachment in Program.ActiveDgnModel.GetDgnAttachments())
            {
                onDgnAttachment(attachment.AsDgnAttachment());
            }
        }

        /// <summary>
        /// gets every reference attachment in the active dgn model
        /// </summary>
        /// <param name="dgnAttachmentFilter"> filter for dgn attachments</param>
        public static List<DgnAttachment> GetFilteredDgnAttachmentsFromActiveDgnModel(Predicate<DgnAttachment> dgnAttachmentFilter)
        {
            List<DgnAttachment> filteredAttachments = new List<DgnAttachment>();

            void addIfFilterPasses(DgnAttachment dgnAttachment)
            {
                if (dgnAttachmentFilter(dgnAttachment))
                    filteredAttachments.Add(dgnAttachment);
            }

            ForEachDgnAttachmentInActiveDgnModel(delegate (DgnAttachment attachment)
            {
                addIfFilterPasses(attachment);
            });

            return filteredAttachments;
        }
    }
}
