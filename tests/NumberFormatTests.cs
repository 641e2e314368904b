/*
 * Adds the Test component to a fresh engine and steps two frames, expecting its number-format
 * checks to log one all-passing summary.
 */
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
		Assert.Contains("MegaFormat tests: 22 passed, 0 failed", Engine.Log);
		Assert.Empty(Engine.Exceptions);
	}
}
