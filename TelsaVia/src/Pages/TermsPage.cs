/*
 * Shows the terms and conditions from a fixed web address in a WebView. The WebView fills the page
 * and sits inside a scroll view.
 */
using Xamarin.Forms;

namespace TelsaVia.Pages
{
	public class TermsPage : ContentPage
    {
		public TermsPage ()
		{
            this.Title = "Terms & Conditions";
            
            WebView wv = new WebView()
            {
                Source = "https://www.learning-centre.example/page/35/0/terms-conditions",
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
        };
            
           
            this.Content = new ScrollView
            {
                Content = wv
            };
		}
	}
}
