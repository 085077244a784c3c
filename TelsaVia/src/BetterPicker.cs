/*
 * Declares a Picker subclass whose only member is an empty constructor.
 */
using Xamarin.Forms;

namespace TelsaVia
{
    public class BetterPicker : Picker
    {
        public BetterPicker()
        {
        }
    }
}
