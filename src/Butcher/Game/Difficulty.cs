namespace Butcher.Game {
	/// <summary>
	/// Story difficulty, ordered from the easiest: the code compares it with &lt;= and &gt;=.
	/// Normal is the default difficulty (SaveData starts at HARDER); HARDEST is THE_HARDEST.
	/// </summary>
	public enum Difficulty {
		HARD = 0,
		HARDER = 1,
		THE_HARDEST = 2,
		IMPOSSIBLE = 3,

		Normal = HARDER,
		HARDEST = THE_HARDEST
	}
}
