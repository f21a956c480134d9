/*
 * Static lookups of strings, icons and bitmaps by name from one resource manager, always in the
 * same culture. GetIcon and GetBitmap return null when the object is missing or of another type.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace App.About
{
	internal class ResourceText
	{
		public static string GetText(string name)
		{
			return resourceManager.GetString(name, culture);
		}

		public static Icon GetIcon(string name)
		{
			return resourceManager.GetObject(name, culture) as Icon;
		}

		public static Bitmap GetBitmap(string name)
		{
			return resourceManager.GetObject(name, culture) as Bitmap;
		}

		private static ResourceManager resourceManager = GarvetraRes.Resources;

		private static CultureInfo culture = GarvetraRes.Culture;
	}
}
