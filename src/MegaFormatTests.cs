using UnityEngine;

/// <summary>
/// Checks MegaFormat against known strings in each notation, logs every mismatch as an error and
/// then one summary line. The notation in use is restored afterwards.
/// </summary>
public static class MegaFormatTests {
	// The last value is formatted with trimZeros false.
	static readonly double[] values = { 0, 0.05, 1.5, 999, 1000, 999999, 1234567, 12345678, -2500, 1e36, 1500 };
	// One row per NUMBER_FORMAT_NOTATION, in its order.
	static readonly string[][] expected = {
		new[] { "0", "0.05", "1.5", "999", "1K", "999K", "1.23M", "12.3M", "-2.5K", "1UDc", "1.50K" },
		new[] { "0", "0.05", "1.5", "999", "1e3", "9.99e5", "1.23e6", "1.23e7", "-2.5e3", "1e36", "1.50e3" },
	};

	public static void RunTests() {
		NUMBER_FORMAT_NOTATION notation = NumberFormatting.NumberFormatNotation;
		int failed = 0;
		for (int n = 0; n < expected.Length; n++) {
			NumberFormatting.NumberFormatNotation = (NUMBER_FORMAT_NOTATION)n;
			NumberFormatting.ClearStringCaches();
			for (int i = 0; i < values.Length; i++) {
				string got = values[i].MegaFormat(i < values.Length - 1);
				if (got != expected[n][i]) {
					failed++;
					Debug.LogError("MegaFormat(" + values[i] + ") in " + (NUMBER_FORMAT_NOTATION)n + ": expected " + expected[n][i] + ", got " + got);
				}
			}
		}
		NumberFormatting.NumberFormatNotation = notation;
		NumberFormatting.ClearStringCaches();
		Debug.Log("MegaFormat tests: " + (expected.Length * values.Length - failed) + " passed, " + failed + " failed");
	}
}
