/*
 * Orders layouts by the lowest output index they contain; null layouts and layouts without outputs
 * sort first and compare equal to one another.
 */
namespace AppCommon.ViewModels.Decoder
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

public class LayoutViewModelComparer<T> : IComparer<T>
where T : LayoutViewModel
{
	public int Compare(T x, T y)
	{
		if ((x == null) || (x.Outputs.Count == 0))
		{
			return ((y == null) || (y.Outputs.Count == 0)) ? 0 : -1;
		}

		if ((y == null) || (y.Outputs.Count == 0))
		{
			return 1;
		}

		return x.Outputs.Min(p => p.Index) - y.Outputs.Min(p => p.Index);
	}
}
}
