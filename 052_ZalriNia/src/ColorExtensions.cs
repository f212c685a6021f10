using System;
using System.Windows.Media;

/// <summary>
/// Extensions methods related to the <see cref="Color"/> type.
/// </summary>
public static class ColorExtensions
{
	/// <summary>
	/// Returns the ARGB represetation of <paramref name="color"/> as a string.
	/// </summary>
	/// <param name="color">Color to format as an ARGB string.</param>
	/// <returns>ARGB hex-string of <paramref name="color"/>.</returns>
	public static string ToArgb(this Color color)
	{
		return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}",
			color.A, color.R, color.G, color.B);
	}

	/// <summary>
	/// Returns the RGB represetation of <paramref name="color"/> as a string.
	/// </summary>
	/// <param name="color">Color to format as an RGB string.</param>
	/// <returns>RGB hex-string of <paramref name="color"/>.</returns>
	public static string ToRgb(this Color color)
	{
		return String.Format("#{0:X2}{1:X2}{2:X2}",
			color.R, color.G, color.B);
	}
}
