using Xamarin.Forms;

namespace TrackerApp.Controls
{
	public class AutoScaleLabel : Label
	{
		public AutoScaleLabel()
		{

		}

		/// <summary>
		/// Fonts scale by ScreenWidth / 480, so 960 wide doubles them.
		/// </summary>
		private double defaultScreenWidth=480;

		protected override void OnParentSet()
		{
			base.OnParentSet();
			FontSize = FontSize * (App.ScreenWidth / defaultScreenWidth);
		}
	}
}
