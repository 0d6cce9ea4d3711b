/*
 * A Button that, when it first gets a parent, multiplies its font size, height request, margin and
 * padding by App.ScreenWidth / 480.
 */
using Xamarin.Forms;

namespace TrackerApp.Controls
{
	public class AutoScaleButton:Button
	{
		public AutoScaleButton ()
		{
		}

		/// <summary>
		/// The factor is App.ScreenWidth / 480. On a screen 720 wide it is 1.5, so a FontSize of 14
		/// becomes 21 and a margin of 10 becomes 15.
		/// </summary>
		private double defaultScreenWidth=480;

		private bool isScaled;

		/// <summary>
		/// Scaling runs the first time the parent is set, so re-parenting does not multiply sizes again.
		/// </summary>
		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (isScaled)
			{
				return;
			}
			isScaled = true;
			FontSize = FontSize * (App.ScreenWidth / defaultScreenWidth);
			// -1 is the Xamarin.Forms default meaning no height request; scaling it would turn
			// that marker into a different negative value.
			if (HeightRequest != -1)
			{
				HeightRequest = HeightRequest * (App.ScreenWidth / defaultScreenWidth);
			}
			Margin = new Xamarin.Forms.Thickness(
				Margin.Left * (App.ScreenWidth / defaultScreenWidth), 
				Margin.Top * (App.ScreenWidth / defaultScreenWidth), 
				Margin.Right * (App.ScreenWidth / defaultScreenWidth), 
				Margin.Bottom * (App.ScreenWidth / defaultScreenWidth)
			);
			Padding = new Xamarin.Forms.Thickness (
				Padding.Left * (App.ScreenWidth / defaultScreenWidth), 
				Padding.Top * (App.ScreenWidth / defaultScreenWidth), 
				Padding.Right * (App.ScreenWidth / defaultScreenWidth), 
				Padding.Bottom * (App.ScreenWidth / defaultScreenWidth)
			);
		}
	}
}
