namespace com.ea.pets.model.proto
{
	public static class ChaseState
	{
		// ChaseObjectDTO.State of a chase object that was never saved (the message's default)
		public const int UNSET = 0;
	}
}
