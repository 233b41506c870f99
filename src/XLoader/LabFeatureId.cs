/*
 * Public feature identifiers. None is first, so it is the zero default.
 */
namespace XLoader
{
    public enum LabFeatureId
    {
        None,
        NorvaNor,
        TelsatraLabsZone,
        TelsatraLabsArea,
        TelsatraLabsExcel,
        TelsatraLabsInventory,
    }
}
