/*
 * An IconImage whose IconSize is scaled once, when it is first parented, by App.ScreenWidth / 480;
 * isScaled stops it scaling again on re-parenting.
 */
using Plugin.Iconize;

namespace TrackerApp.Controls
{
	public class AutoScaleIconImage:IconImage
	{
		public AutoScaleIconImage ()
		{
		}

		private double defaultScreenWidth=480;

		private bool isScaled;

		protected override void OnParentSet()
		{
			base.OnParentSet ();
			if (isScaled)
			{
				return;
			}
			isScaled = true;
			IconSize = IconSize * (App.ScreenWidth / defaultScreenWidth);
		}
	}
}
