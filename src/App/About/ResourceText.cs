using System.Drawing;
using System.Globalization;
using System.Resources;

namespace App.About
{
	internal class ResourceText
	{
		public static string GetText(string name)
		{
			string @string = resourceManager.GetString(name, culture);
			
			return @string;
		}

		public static Icon GetIcon(string name)
		{
			Icon result = resourceManager.GetObject(name, culture) as Icon;
			
			return result;
		}

		public static Bitmap GetBitmap(string name)
		{
			Bitmap result = resourceManager.GetObject(name, culture) as Bitmap;
			
			return result;
		}

		private static ResourceManager resourceManager = GarvetraRes.Resources;

		private static CultureInfo culture = GarvetraRes.Culture;
	}
}
