/*
 * Represents the "+" page entry. It has no uri, navigator or interaction service, Load does
 * nothing, and Close only raises the Closed event for itself.
 */
using System;
using System.Threading.Tasks;
using Client.Wpf.Navigator;

namespace Client.Wpf.ViewModel
{
    public class AddPageViewModel: PageBaseViewModel
    {

        public AddPageViewModel() : base(null, null, null)
        {
            Title = "+";
        }

        public override bool IsUseless {get { return true; }}

        public override async Task Load(bool refresh)
        {
            await Task.Delay(0);
        }

        public override async Task Close()
        {
            await Task.Delay(0);
            // Raises Closed with this page as the resource, so listeners learn that the page has
            // closed.
            OnClosed(new ResourceClosedEventArgs(this));
        }
    }
}
