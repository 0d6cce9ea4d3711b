/*
 * A Label whose FontSize is multiplied by App.ScreenWidth / 480 the first time it gets a parent,
 * and never after that.
 */
using Xamarin.Forms;

namespace TrackerApp.Controls
{
	public class AutoScaleLabel : Label
	{
		public AutoScaleLabel()
		{

		}

		private double defaultScreenWidth=480;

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
