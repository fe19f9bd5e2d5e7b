using System.Collections.Generic;

public static class StaticUtils {
	public static List<CurrentPlayers> CurrentUsers = new List<CurrentPlayers>();
	public static bool IsLocalGame;
	public static bool IsMyTurn;
	// One computer player's name per head, in head order.
	public static string[] names = new string[] { "Otto", "Lucy", "Hugo", "Nina", "Igor", "Ruby", "Max", "Zoe" };
}
