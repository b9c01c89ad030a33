namespace GarveNo.core.Windows.Controls
{
    /// <summary>
    /// Declaration of the OnPrevPageEventHandler which is raised 
    /// when a page event is raised for the container
    /// </summary>
    public delegate void OnPrevPageEvent();

}
