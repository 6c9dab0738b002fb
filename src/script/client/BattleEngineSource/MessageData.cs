/// <summary>
/// Identifies a message by id and type, with a flag for whether it is the player's own.
/// </summary>
public struct MessageData 
{
	public bool self;
	public long messageId;
	public int messageType;
}
