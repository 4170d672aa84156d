/*
 * Match outcome codes, ranked from concede at 0 to absolute victory at 4.
 */
namespace GolemArcana {
	public class GameRankings {
		public const int ABSOLUTE_VICTORY = 4;
		public const int VICTORY = 3;
		public const int DRAW = 2;
		public const int LOSE = 1;
		public const int CONCEDE = 0;
	}
}
