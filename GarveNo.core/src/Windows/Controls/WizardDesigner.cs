/*
 * Design-time designer for Wizard controls. When a Wizard is selected, it passes left-button
 * presses and double-clicks to that Wizard's ClickButtons instead of the default handling, and it
 * hides the grid.
 */
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing;

namespace GarveNo.core.Windows.Controls
{
    public class WizardDesigner : ParentControlDesigner
    {
        protected override void WndProc(ref Message msg)
        {
            if (msg.Msg == 0x0201 || msg.Msg == 0x0203)
            {
                ISelectionService s = (ISelectionService)GetService(typeof(ISelectionService));
                if (s.PrimarySelection is Wizard)
                {
                    Wizard p = (Wizard)s.PrimarySelection;
                    // LParam holds x in its low 16 bits and y in its high 16 bits, and the short
                    // casts keep negative values, so 0x0014FFFF gives x -1 and y 20.
                    int x = unchecked((short)((long)msg.LParam & 0xFFFF));
                    int y = unchecked((short)(((long)msg.LParam & 0xFFFF0000) >> 16));
                    p.ClickButtons(msg.HWnd, new Point(x, y));
                    return;
                }
            }
            base.WndProc(ref msg);
        }

        protected override bool DrawGrid
        {
            get { return false; }
        }    
    } 

}
