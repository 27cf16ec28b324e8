using System.Drawing;

namespace CynoVio.Util
{
	public class Constants
	{
		/// <summary>
		/// Button colors that Tools.disableContainerControl and enableContainerControl apply.
		/// </summary>
		public static Color DisabledButtonColor = Color.DimGray;
		public static Color EnabledButtonColor = Color.Silver;
	}
}
