namespace GarveNo.core
{
    /// <summary>
    /// A callback with no arguments, such as a dialog's button event.
    /// </summary>
    public delegate void BasicCallbackHandler();
}
