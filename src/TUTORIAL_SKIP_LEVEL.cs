/// <summary>
/// Cast to int as the number of tutorial stages to skip; NO_SKIP is 0.
/// </summary>
public enum TUTORIAL_SKIP_LEVEL {
	NO_SKIP,
}
