using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// The save export (text to copy out and paste back in) and the local save kept in ObscuredPrefs.
public class SaveExportTests : IDisposable
{
	readonly string dataPath = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N"));
	readonly string previousDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");

	public SaveExportTests()
	{
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Engine.Reset();
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", previousDataPath);
		Engine.Reset();
		Directory.Delete(dataPath, true);
	}

	static GameState SampleState()
	{
		GameState g = new GameState();
		g.GameSaveVersion = "1.2.3";
		g.DerpySlurps = 42;
		g.Cookies = 1.5e12;
		g.CurrentSpeciesID = 4;
		g.EarnedMutationPoints = 7;
		g.DialogsFinished.Add(3);
		g.DialogsFinished.Add(6);
		return g;
	}

	static void AssertSameState(GameState expected, GameState actual)
	{
		Assert.NotNull(actual);
		Assert.Equal((string)expected.GameSaveUniqueId, (string)actual.GameSaveUniqueId);
		Assert.Equal(42d, (double)actual.DerpySlurps);
		Assert.Equal(new[] { 3, 6 }, actual.DialogsFinished);
		Assert.Equal(Serializer.JSONSerializedGame(expected), Serializer.JSONSerializedGame(actual));
	}

	[Fact]
	public void ExportStringGivesTheSameStateBack()
	{
		GameState g = SampleState();

		string export = Serializer.ExportGameString(g);

		Assert.DoesNotContain("DerpySlurps", export);
		Convert.FromBase64String(export);
		AssertSameState(g, Serializer.GameStateFromExportString(export));
	}

	[Fact]
	public void TextThatIsNotAnExportIsRefused()
	{
		Assert.Throws<FormatException>(() => Serializer.GameStateFromExportString("This is not a save game!"));

		// Base64, but of plain text rather than a compressed, encrypted save.
		string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes(Serializer.JSONSerializedGame(SampleState())));
		GameState g = null;
		try { g = Serializer.GameStateFromExportString(plain); } catch (Exception) { }
		Assert.Null(g);
	}

	[Fact]
	public void LocalSaveIsLoadedBackFromThePrefsFile()
	{
		GameState g = SampleState();

		Serializer.Save("LocalSave", g);

		Assert.DoesNotContain("DerpySlurps", File.ReadAllText(Path.Combine(dataPath, "PlayerPrefs.json")));
		// A reset drops the prefs held in memory, so the load reads the file.
		Engine.Reset();
		AssertSameState(g, Serializer.Load("LocalSave"));
		Assert.Null(Serializer.Load("savegame"));
	}
}
