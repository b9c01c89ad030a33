using System.ComponentModel;

namespace GarveNo.core.Windows.Controls
{
    /// <summary>
    /// Declaration of the OnNextPageEventHandler which is raised 
    /// when a page event is raised for the container
    /// </summary>
    public delegate void OnNextPageEvent(CancelEventArgs args);

}
