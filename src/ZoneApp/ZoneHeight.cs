/*
 * Three ways to set a zone's height. ActualHeight is first, so it is the default.
 */
namespace ZoneApp
{
    public enum ZoneHeight
    {
        ActualHeight,
        NextBuildingStorey,
        ZoneHeightParameter,
    }
}
