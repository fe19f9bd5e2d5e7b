/// <summary>
/// One seat's player: points, seat position, user name and AIidx.
/// </summary>
public class CurrentPlayers {
	public int points;
	public int position;
	public string userName;
	public int AIidx;
}
