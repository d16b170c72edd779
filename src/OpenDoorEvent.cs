/// <summary>
/// Sent with "OpenDoor". A class, so a door that opens takes its key out of keyCount for the
/// sender to see.
/// </summary>
public class OpenDoorEvent
{
	public int keyCount;
}
