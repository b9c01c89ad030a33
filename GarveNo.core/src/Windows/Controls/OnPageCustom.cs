/*
 * Delegate type with no parameters and no return value, used for a custom page event in the wizard
 * controls.
 */
namespace GarveNo.core.Windows.Controls
{
    public delegate void OnPageCustom();
}
