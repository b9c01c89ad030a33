namespace GarveNo.core.Windows.Controls
{
    /// <summary>
    /// Provides the event handler that is raised when OnSetActive 
    /// is invoked with the page argument that has raised the event
    /// </summary>
    public delegate void PageEventHandler(object sender, PageEventArgs e);
}
