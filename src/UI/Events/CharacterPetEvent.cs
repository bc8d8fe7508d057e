/// <summary>
/// Four events for a petting gesture: start, a completed pet, a failure and a stop. Each carries
/// only the character string given at construction, which cannot be set from outside.
/// </summary>
public class CharacterPetEventStart : ZGameEvent
{
	public string Character { get; private set; }

	public CharacterPetEventStart (string character)
	{
		Character = character;
	}
}

public class CharacterPetEventStop : ZGameEvent
{
	public string Character { get; private set; }
	public CharacterPetEventStop(string character){
		Character = character;
	}
}

public class CharacterPetEvent : ZGameEvent
{
	public string Character { get; private set; }
	public CharacterPetEvent(string character){
		Character = character;
	}
}

public class CharacterPetEventFail : ZGameEvent
{
	public string Character { get; private set; }
	public CharacterPetEventFail(string character){
		Character = character;
	}

}
