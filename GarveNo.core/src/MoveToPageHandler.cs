using GarveNo.core.Windows.Controls;

namespace GarveNo.core
{
    /// <summary>
    /// Used to move the wizard to the given page
    /// </summary>
    internal delegate void MoveToPageHandler(WizardPage page);
}
