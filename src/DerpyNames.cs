/// <summary>
/// Names for new Derps, picked at random by sex. Creature.Name lowercases all but the first letter.
/// </summary>
public static class DerpyNames {
	public static readonly string[] BOY_NAMES = {
		"BOB", "TOM", "JIM", "SAM", "MAX", "LEO", "BEN", "GUS", "OTTO", "HUGO",
		"FRED", "CARL", "DAVE", "EARL", "HANK", "IVAN", "JACK", "KURT", "LOU", "NED",
	};
	public static readonly string[] GIRL_NAMES = {
		"ANN", "AMY", "EVA", "IDA", "MAY", "SUE", "ZOE", "BEA", "DOT", "FAY",
		"GIGI", "HOPE", "JUNE", "KATE", "LILY", "MAUD", "NELL", "OLGA", "PEG", "ROSE",
	};
}
