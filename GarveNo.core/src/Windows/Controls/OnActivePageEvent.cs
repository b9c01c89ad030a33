/*
 * Delegate type with no parameters and no return value, used for the wizard page control's
 * active-page event.
 */
namespace GarveNo.core.Windows.Controls
{
    public delegate void OnActivePageEvent();
}
