using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace XLoader
{
    /// <summary>
    /// Remembers, per open document, the unique ids of the debug elements XDebugUtils creates, so
    /// CleanUpDebug can delete them.
    /// </summary>
    public class XDebugStorageEx
    {
        private readonly Dictionary<Document, List<string>> ids = new Dictionary<Document, List<string>>();

        public void Set(Document doc, string uniqueId)
        {
            if (!ids.TryGetValue(doc, out var list))
            {
                ids[doc] = list = new List<string>();
            }
            list.Add(uniqueId);
        }

        /// <summary>
        /// The ids of the recorded elements that are still in the document.
        /// </summary>
        public List<ElementId> Get(Document doc) =>
            ids.TryGetValue(doc, out var list)
                ? list.Select(doc.GetElement).Where(e => e != null).Select(e => e.Id).ToList()
                : new List<ElementId>();

        public void ReSet(Document doc) => ids.Remove(doc);
    }

    /// <summary>
    /// Drops the duplicate-instance warnings that placing debug points on top of each other raises.
    /// </summary>
    public class IgnoreDuplicateInstance : IFailuresPreprocessor
    {
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (FailureMessageAccessor message in failuresAccessor.GetFailureMessages())
            {
                if (message.GetFailureDefinitionId() == BuiltInFailures.OverlapFailures.DuplicateInstances)
                {
                    failuresAccessor.DeleteWarning(message);
                }
            }
            return FailureProcessingResult.Continue;
        }
    }
}
