using System;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Short number strings for labels: three significant digits, cut rather than rounded (999999
/// reads 999K, never 1000K), and from 1000 up a power of ten in the chosen notation: 12345678
/// reads 12.3M (STANDARD) or 1.23e7 (SCIENTIFIC).
/// trimZeros true (the default) drops trailing zeros (1.5K, 2); false keeps all three digits
/// (1.50K, 2.00), for values that change in small steps.
/// </summary>
public static class NumberFormatting {
	public static NUMBER_FORMAT_NOTATION NumberFormatNotation = NUMBER_FORMAT_NOTATION.STANDARD;

	// STANDARD suffix for each power of 1000; past the last one STANDARD writes "e" and the power.
	static string[] suffixes;
	// Suffix per exponent for the current notation.
	static Dictionary<int, string> suffixCache = new Dictionary<int, string>();

	/// <summary>
	/// Builds the suffixes: K, M, B, then short Latin names for each "-illion": T, Qa, Qi, Sx, Sp,
	/// Oc, No, Dc, UDc, DDc ... up to NoNog (10^300).
	/// </summary>
	public static void Init() {
		string[] units = { "", "U", "D", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No" };
		string[] tens = { "", "Dc", "Vg", "Tg", "Qag", "Qig", "Sxg", "Spg", "Ocg", "Nog" };
		suffixes = new string[101];
		suffixes[1] = "K";
		suffixes[2] = "M";
		suffixes[3] = "B";
		for (int i = 4; i < suffixes.Length; i++)
			suffixes[i] = units[(i - 1) % 10] + tens[(i - 1) / 10];
		ClearStringCaches();
	}

	public static void ClearStringCaches() {
		suffixCache.Clear();
	}

	public static string MegaFormat(this double value, bool trimZeros = true) {
		if (value < 0) return "-" + MegaFormat(-value, trimZeros);
		if (value == 0) return "0";
		int exp = (int)Math.Floor(Math.Log10(value));
		int power = exp < 3 ? 0 : NumberFormatNotation == NUMBER_FORMAT_NOTATION.SCIENTIFIC ? exp : exp - exp % 3;
		int decimals = Math.Max(0, 2 - (exp - power));
		double scale = Math.Pow(10, decimals);
		// The small addition keeps binary noise (2.9999999999999996) from cutting a digit.
		double mantissa = Math.Floor(value / Math.Pow(10, power) * scale + 1e-9) / scale;
		string s = mantissa.ToString("F" + decimals, CultureInfo.InvariantCulture);
		if (trimZeros && decimals > 0) s = s.TrimEnd('0').TrimEnd('.');
		return power == 0 ? s : s + Suffix(power);
	}

	public static string MegaFormat(this float value, bool trimZeros = true) {
		// Through the float's shortest text, so 3.3f counts as 3.3 and not 3.2999999.
		return MegaFormat(double.Parse(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), trimZeros);
	}

	public static string MegaFormat(this ObscuredInt value, bool trimZeros = true) {
		return MegaFormat((double)(int)value, trimZeros);
	}

	static string Suffix(int power) {
		string s;
		if (!suffixCache.TryGetValue(power, out s)) {
			if (suffixes == null) Init();
			s = NumberFormatNotation == NUMBER_FORMAT_NOTATION.STANDARD && power / 3 < suffixes.Length ? suffixes[power / 3] : "e" + power;
			suffixCache[power] = s;
		}
		return s;
	}
}
