using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Extensions {
	/// <summary>
	/// Cuts toward zero to the given number of significant digits: 274.4 with 2 gives 270.
	/// </summary>
	public static double TruncateToSignificantDigits(this double d, int digits) {
		return Significant(d, digits, false);
	}

	public static double RoundToSignificantDigits(this double d, int digits) {
		return Significant(d, digits, true);
	}

	// Scales by an exact power of ten so that the kept digits are the whole part.
	static double Significant(double d, int digits, bool round) {
		if (d == 0) return 0;
		int e = digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(d)));
		double p = Math.Pow(10, Math.Abs(e));
		double x = e >= 0 ? d * p : d / p;
		x = round ? Math.Round(x, MidpointRounding.AwayFromZero) : Math.Truncate(x);
		return e >= 0 ? x / p : x * p;
	}

	public static Color ChangeAlpha(this Color c, float alpha) {
		return new Color(c.r, c.g, c.b, alpha);
	}

	/// <summary>
	/// Moves each channel the given fraction of the way to white; alpha is kept.
	/// </summary>
	public static Color LightenColor(this Color c, float amount) {
		return new Color(c.r + (1f - c.r) * amount, c.g + (1f - c.g) * amount, c.b + (1f - c.b) * amount, c.a);
	}

	/// <summary>
	/// Scales each channel down by the given fraction (0.3 is 30% darker); alpha is kept.
	/// </summary>
	public static Color DarkenColor(this Color c, float amount) {
		return new Color(c.r * (1f - amount), c.g * (1f - amount), c.b * (1f - amount), c.a);
	}

	/// <summary>
	/// A random element, or the default (null) when there is none.
	/// </summary>
	public static T Random<T>(this IEnumerable<T> source) {
		List<T> items = source.ToList();
		return items.Count == 0 ? default(T) : items[UnityEngine.Random.Range(0, items.Count)];
	}

	/// <summary>
	/// Shuffles the list in place and returns it.
	/// </summary>
	public static IList<T> Shuffle<T>(this IList<T> list) {
		for (int i = list.Count - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T t = list[i];
			list[i] = list[j];
			list[j] = t;
		}
		return list;
	}
}
