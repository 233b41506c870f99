/*
 * Declares four enums with two members each for export choices. FileStatus is internal to the
 * assembly, and the other three are public.
 */
namespace XLoader
{
    public enum DataScope
    {
        BodyOnly,
        AsDisplayed
    }

    internal enum FileStatus
    {
        InProject,
        InSharedFile
    }

    public enum ExportMode
    {
        NewOverwrite,
        ExistingUpdate
    }

    public enum ExportTarget
    {
        SingleFile,
        CommonFile
    }
}
