/*
 * Internal delegate types: one sets a status string on a Windows Forms control, and two take no
 * arguments.
 */
using System.Windows.Forms;


namespace GarveNo.core
{
    internal delegate void SetRegistrationStatusHandler(Control control, string status);
    internal delegate void SetErrorStateHandler();
    internal delegate void RegisterHandler();
}
