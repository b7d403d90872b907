/*
 * Looks up civil alignments by name across the active model's reference attachments, skipping
 * attachments whose file is missing. GetAlignmentName builds the name format the other methods
 * compare against: the bare alignment name for alignments in the active file and model, otherwise
 * a colon-joined file, model, logical name and alignment name. Each search opens a
 * ConsensusConnection per attachment and walks its geometric models. A name containing a colon is
 * matched against that qualified form, and other names against the bare alignment name.
 */
using Bentley.DgnPlatformNET;
using Bentley.ECObjects.Instance;

using Bentley.CifNET.SDK;
using Bentley.CifNET.SDK.Edit;
using Bentley.CifNET.GeometryModel.SDK;
using System;
using System.Linq;
using System.IO;

using Bentley.DgnPlatformNET.Elements;

namespace PlaceBlockGroup
{
    public static class AlignmentUtility
    {
        // filters out missing file attachments. 
        private static bool DgnAttachmentFilter(DgnAttachment attachment)
        {
            return !attachment.IsMissingFile;
        }

        /// <summary>
        /// Despite its name, this only reports whether a matching alignment exists; nothing is set.
        /// A name without a colon is first tried as a substring of any alignment name in the active
        /// geometric model, and false is returned at once if there is no active model. If that
        /// finds nothing, the attachments are searched for an exact match.
        /// </summary>
        public static bool SetCurrentAlignmentFromName(string name)
        {
            if (!name.Contains(":"))
            {
                GeometricModel model = ConsensusConnectionExtensions.GetActiveGeometricModel(ConsensusConnectionEdit.GetActive());
                if (model == null) return false;
                if (model.Alignments.FirstOrDefault(x => x.Name.Contains(name)) != null) return true;
            }

            foreach (var attachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                using (var connection = new ConsensusConnection(attachment))
                {
                    foreach (var model in connection.GetAllGeometricModels())
                    {
                        foreach (var alignment in model.Alignments)
                        {
                            var alignmentName = name.Contains(":") ? GetAlignmentName(alignment) : alignment.Name;
                            if (name == alignmentName)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the name of an alignment including the filename and model name if it exists in an attachment
        /// </summary>
        public static string GetAlignmentName(Alignment alignment)
        {
            if (alignment == null) return string.Empty;
            var model = alignment.DgnModel;
            string modelName = model.GetModelInfo().Name;
            string modelLogicalName = model.GetModelInfo().DefaultRefLogical;
            string fileName = model.GetDgnFile().GetFileName();
            fileName = Path.GetFileName(fileName);
            string alignmentName = alignment.Name;

            string activeFileName = Program.microstation.ActiveDesignFile.Name;
            string activeModelName = Program.microstation.ActiveModelReference.Name;
            string activeModelLogicalName = Program.microstation.ActiveModelReference.DefaultLogicalName;

            // Example: alignment CL1 in model Design, logical name Ref1, of road.dgn seen from
            // another file gives road.dgn:Design:Ref1:CL1; the same alignment inside the active
            // file and model gives just CL1.
            if (modelName == activeModelName && modelLogicalName == activeModelLogicalName && fileName == activeFileName) return alignmentName;
            return $"{fileName}:{modelName}:{modelLogicalName}:{alignmentName}";

        }

        /// <summary>
        /// finds alignment given name. Expects name to have filename and model name if it has them.
        /// The connection that holds the alignment found stays open, so the alignment can be used.
        /// </summary>
        public static Alignment FindAlignmentByName(string name)
        {
            foreach (var attachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                // Not disposed when an alignment is returned, because the returned alignment
                // depends on its open connection; connections that held no match are disposed
                // below.
                var connection = new ConsensusConnection(attachment);
                foreach (var model in connection.GetAllGeometricModels())
                {
                    foreach (var alignment in model.Alignments)
                    {
                        var alignmentName = name.Contains(":") ? GetAlignmentName(alignment) : alignment.Name;
                        if (name == alignmentName)
                            return alignment;
                    }
                }
                connection.Dispose();
            }
            return null;
        }

        /// <summary>
        /// returns if the alignment exists by a given name, which may include the model file name and the model name if its from a refernece
        /// </summary>
        public static bool AlignmentExists(string name)
        {
            foreach (var attachment in DesignModelUtility.GetFilteredDgnAttachmentsFromActiveDgnModel(DgnAttachmentFilter))
            {
                using (var connection = new ConsensusConnection(attachment))
                {
                    foreach (var model in connection.GetAllGeometricModels())
                    {
                        foreach (var alignment in model.Alignments)
                        {
                            var alignmentName = GetAlignmentName(alignment);
                            // This is a substring match on the qualified name, so a bare name such
                            // as CL1, a full qualified name, or a fragment such as CL all match,
                            // and an empty name returns true when any alignment exists.
                            if (alignmentName.Contains(name))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

    }

}
