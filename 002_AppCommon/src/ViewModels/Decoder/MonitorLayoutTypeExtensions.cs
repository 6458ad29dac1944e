/*
 * Places a sequence of outputs for a chosen monitor arrangement and hands each item its computed
 * rectangle through the callback. Every rectangle is videoSize large, while videoAdvance is the
 * step between consecutive origins, so the two can differ to leave gaps or overlap. A 2x2 request
 * with other than four items falls back to Horizontal, and the arrangement actually used is
 * returned to the caller.
 */
namespace AppCommon.ViewModels.Decoder
{
	using System.Collections.Generic;
	using System.Linq;
	using QUALETRO.Types;

public static class MonitorLayoutTypeExtensions
{
	public static MonitorLayoutType ApplyToList<T>(this MonitorLayoutType layoutType,
		IEnumerable<T> outputList,
		SizeDouble videoSize,
		SizeDouble videoAdvance,
		System.Action<T, RectangleDouble> func)
	{
		if ((layoutType == MonitorLayoutType.Layout2x2) && (outputList.Count() != 4))
		{
			layoutType = MonitorLayoutType.Horizontal;
		}

		// Any other layout type matches no case, so func is never called and the type is returned
		// unchanged.
		switch (layoutType)
		{
			case MonitorLayoutType.Horizontal:
				{
					double left = 0;

					foreach (var item in outputList)
					{
						func(item, new RectangleDouble
						{
							Top = 0,
							Bottom = videoSize.Height,
							Left = left,
							Right = left + videoSize.Width,
						});

						left += videoAdvance.Width;
					}
				}
				break;

			case MonitorLayoutType.Vertical:
				{
					double top = 0;

					foreach (var item in outputList)
					{
						func(item, new RectangleDouble
						{
							Top = top,
							Bottom = top + videoSize.Height,
							Left = 0,
							Right = videoSize.Width,
						});

						top += videoAdvance.Height;
					}
				}
				break;

			case MonitorLayoutType.Layout2x2:
				if (outputList.Count() == 4)
				{
					var counter = 1;
					double left = 0;
					double top = 0;

					foreach (var item in outputList)
					{
						func(item, new RectangleDouble
						{
							Top = top,
							Bottom = top + videoSize.Height,
							Left = left,
							Right = left + videoSize.Width,
						});

						// counter starts at 1, so odd counts step right and even counts wrap to a
						// new row: items land at (0,0), (advance.Width,0), (0,advance.Height),
						// (advance.Width,advance.Height).
						if (counter++ % 2 == 1)
						{
							left += videoAdvance.Width;
						}
						else
						{
							left = 0;
							top += videoAdvance.Height;
						}
					}
				}
				break;
		}

		return layoutType;
	}
}
}
