using UnityEngine;
using Xunit;

public class NumberFormatTests
{
	[Fact]
	public void TestSceneRunsTheNumberFormatChecksOnceAtStart()
	{
		Engine.Reset();
		new GameObject("Test").AddComponent<Test>();
		Engine.Step(0.02f);
		Engine.Step(0.02f);

		Assert.Single(Engine.Log, l => l.StartsWith("MegaFormat tests:"));
		Assert.Contains("MegaFormat tests: 33 passed, 0 failed", Engine.Log);
		Assert.Empty(Engine.Exceptions);
	}

	// One value a rule: zero, a negative, below the first suffix, the first suffix, kept zeros, a later
	// suffix, past the suffix table, and each notation.
	[Theory]
	[InlineData(0d, NUMBER_FORMAT_NOTATION.STANDARD, true, "0")]
	[InlineData(-1999.9, NUMBER_FORMAT_NOTATION.STANDARD, true, "-1.99K")]
	[InlineData(999.99, NUMBER_FORMAT_NOTATION.STANDARD, true, "999")]
	[InlineData(1000d, NUMBER_FORMAT_NOTATION.STANDARD, true, "1K")]
	[InlineData(1.5e9, NUMBER_FORMAT_NOTATION.STANDARD, false, "1.50B")]
	[InlineData(3.21e17, NUMBER_FORMAT_NOTATION.STANDARD, true, "321Qa")]
	[InlineData(1e303, NUMBER_FORMAT_NOTATION.STANDARD, true, "1e303")]
	[InlineData(45678, NUMBER_FORMAT_NOTATION.SCIENTIFIC, true, "4.56e4")]
	[InlineData(45678, NUMBER_FORMAT_NOTATION.ENGINEERING, true, "45.6e3")]
	public void MegaFormatKeepsThreeDigitsCutAndAddsThePowerInTheNotation(double value, NUMBER_FORMAT_NOTATION notation, bool trimZeros, string expected)
	{
		NumberFormatting.Init();
		NumberFormatting.NumberFormatNotation = notation;
		NumberFormatting.ClearStringCaches();
		try {
			Assert.Equal(expected, NumberFormatting.MegaFormat(value, trimZeros));
		} finally {
			NumberFormatting.NumberFormatNotation = NUMBER_FORMAT_NOTATION.STANDARD;
			NumberFormatting.ClearStringCaches();
		}
	}
}
