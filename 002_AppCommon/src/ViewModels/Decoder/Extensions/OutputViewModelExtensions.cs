/*
 * Reads an output's original layout rectangle, using RectangleDouble.Default when VideoOut,
 * Settings or the rectangle is null, and can convert it to a WPF Rect.
 */
namespace AppCommon.ViewModels.Decoder.Extensions
{
	using System.Windows;
	using QUALETRO.Types;
	using QUALETRO.Types.Decoder;

	public static class OutputViewModelExtensions
	{
		public static RectangleDouble GetRectDouble(this OutputViewModel output)
		{
			return output.VideoOut?.Settings?.OrigLayoutRect ?? RectangleDouble.Default;
		}

		public static Rect GetRect(this OutputViewModel output)
		{
			RectangleDouble rect = output.GetRectDouble();

			return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
		}
	}
}
