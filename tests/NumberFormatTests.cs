using CodeStage.AntiCheat.ObscuredTypes;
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

	[Theory]
	[InlineData(0d, NUMBER_FORMAT_NOTATION.STANDARD, true, "0")]
	[InlineData(-0.5, NUMBER_FORMAT_NOTATION.STANDARD, true, "-0.5")]
	[InlineData(0.00123, NUMBER_FORMAT_NOTATION.STANDARD, true, "0.00123")]
	[InlineData(2.25, NUMBER_FORMAT_NOTATION.STANDARD, true, "2.25")]
	[InlineData(2d, NUMBER_FORMAT_NOTATION.STANDARD, false, "2.00")]
	[InlineData(999.99, NUMBER_FORMAT_NOTATION.STANDARD, true, "999")]
	[InlineData(1000d, NUMBER_FORMAT_NOTATION.STANDARD, true, "1K")]
	[InlineData(-1999.9, NUMBER_FORMAT_NOTATION.STANDARD, true, "-1.99K")]
	[InlineData(1.5e9, NUMBER_FORMAT_NOTATION.STANDARD, true, "1.5B")]
	[InlineData(1.5e9, NUMBER_FORMAT_NOTATION.STANDARD, false, "1.50B")]
	[InlineData(2e12, NUMBER_FORMAT_NOTATION.STANDARD, true, "2T")]
	[InlineData(3.21e17, NUMBER_FORMAT_NOTATION.STANDARD, true, "321Qa")]
	[InlineData(1e33, NUMBER_FORMAT_NOTATION.STANDARD, true, "1Dc")]
	[InlineData(4.56e39, NUMBER_FORMAT_NOTATION.STANDARD, true, "4.56DDc")]
	[InlineData(1e303, NUMBER_FORMAT_NOTATION.STANDARD, true, "1e303")]
	[InlineData(999.99, NUMBER_FORMAT_NOTATION.SCIENTIFIC, true, "999")]
	[InlineData(45678, NUMBER_FORMAT_NOTATION.SCIENTIFIC, true, "4.56e4")]
	[InlineData(-7e20, NUMBER_FORMAT_NOTATION.SCIENTIFIC, false, "-7.00e20")]
	[InlineData(45678, NUMBER_FORMAT_NOTATION.ENGINEERING, true, "45.6e3")]
	[InlineData(7e20, NUMBER_FORMAT_NOTATION.ENGINEERING, true, "700e18")]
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

	[Fact]
	public void FloatAndObscuredIntFormatLikeTheirValue()
	{
		NumberFormatting.Init();
		Assert.Equal("3.3", 3.3f.MegaFormat());
		Assert.Equal("12.3K", ((ObscuredInt)12345).MegaFormat(true));
	}
}
