/*
 * An Entry whose FontSize is multiplied once, on first parenting, by App.ScreenWidth / 480, so a
 * screen 960 wide doubles it.
 */
using Xamarin.Forms;

namespace TrackerApp.Controls
{
	public class AutoScaleEntry : Entry
	{
		public AutoScaleEntry()
		{
		}

        private double defaultScreenWidth = 480;

        private bool isScaled;

		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (isScaled)
			{
				return;
			}
			isScaled = true;
			FontSize = FontSize * (App.ScreenWidth / defaultScreenWidth);
		}
	}
}
