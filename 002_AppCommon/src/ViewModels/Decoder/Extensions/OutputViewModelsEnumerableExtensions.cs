namespace AppCommon.ViewModels.Decoder.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using QUALETRO.Types;
	using QUALETRO.Types.Decoder;

	public static class OutputViewModelsEnumerableExtensions
	{
		/// <summary>
		/// Rescales every output rectangle into 0..1 of the union bounds, e.g. rects 100-300 and
		/// 300-500 become 0-0.5 and 0.5-1.
		/// </summary>
		public static IEnumerable<OutputViewModel> Normalize(this IEnumerable<OutputViewModel> layout)
		{
			if (layout.Count() == 0)
			{
				return layout;
			}

			// Shift all rectangles to start at 0,0 and create delta layoutSize
			var leftMost = layout.Min(p => p.GetRect().Left);
			var topMost = layout.Min(p => p.GetRect().Top);
			var rightMost = layout.Max(p => p.GetRect().Right);
			var bottomMost = layout.Max(p => p.GetRect().Bottom);

			var newOrigin = new PositionDouble { X = leftMost, Y = topMost };
			var newLayoutSize = new SizeDouble { Width = rightMost - leftMost, Height = bottomMost - topMost };

			void FixRect(RectangleDouble rectToFix)
			{
				// Size is read before Left and Top change so Right and Bottom keep the original
				// extents.
				var rectSize = rectToFix.Size;

				rectToFix.Left = (rectToFix.Left - newOrigin.X) / newLayoutSize.Width;
				rectToFix.Top = (rectToFix.Top - newOrigin.Y) / newLayoutSize.Height;
				rectToFix.Right = rectToFix.Left + (rectSize.Width / newLayoutSize.Width);
				rectToFix.Bottom = rectToFix.Top + (rectSize.Height / newLayoutSize.Height);
			}

			// update all layout rects to take into account the new zoom level
			foreach (var output in layout)
			{
				// A missing rectangle is filled with the default before scaling; an output with
				// no VideoOut or Settings is skipped.
				if (output.VideoOut?.Settings == null)
				{
					continue;
				}

				if (output.VideoOut.Settings.OrigLayoutRect == null)
				{
					output.VideoOut.Settings.OrigLayoutRect = RectangleDouble.Default;
				}

				FixRect(output.VideoOut.Settings.OrigLayoutRect);

				// A result equal to the default is stored as null again, matching the missing
				// case.
				if (output.VideoOut.Settings.OrigLayoutRect == RectangleDouble.Default)
				{
					output.VideoOut.Settings.OrigLayoutRect = null;
				}
			}

			return layout;
		}
	}
}
