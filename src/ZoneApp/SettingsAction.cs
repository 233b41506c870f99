/*
 * Declares the settings actions Add, Rename and Delete, with None as the zero default.
 */
using Autodesk.Revit.UI;

using System.Windows;

namespace ZoneApp
{
    public enum SettingsAction
    {
        None,
        Add,
        Rename,
        Delete,
    }
}
