// Stand-in for the host shell's taltaVel.Utilities.PromoLibrary.PromotionsFrame: the area at the
// bottom of a gadget where the shell shows its promotions. Here it is a plain, empty content area.
using System.Windows.Controls;

namespace taltaVel.Utilities.PromoLibrary
{
    public class PromotionsFrame : ContentControl
    {
    }
}
