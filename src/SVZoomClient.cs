using System.Collections.Generic;

/// <summary>
/// The client of the live messages: it takes the messages of the services it is friends with.
/// </summary>
public class SVZoomClient
{
	private static SVZoomClient sInstance;

	private readonly HashSet<string> mFriends = new HashSet<string>();

	public static SVZoomClient Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new SVZoomClient();
			}
			return sInstance;
		}
	}

	public void AddFriend(string name)
	{
		mFriends.Add(name);
	}

	public void RemoveFriend(string name)
	{
		mFriends.Remove(name);
	}
}
