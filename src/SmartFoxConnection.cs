using Sfs2X;

// The client that the login and lobby scenes leave connected; null when there is none.
public static class SmartFoxConnection {
	public static SmartFox Connection;
}
