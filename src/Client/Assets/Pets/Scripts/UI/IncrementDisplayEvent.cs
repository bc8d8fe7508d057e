/// <summary>
/// Game event pairing a gift type with an amount to add, both fixed by the constructor.
/// </summary>
public class IncrementDisplayEvent : ZGameEvent
{
    public zFriendFlixUser.GiftTypes m_Type;
    //The amount to add
    public int m_AmountToAdd;

    public IncrementDisplayEvent(zFriendFlixUser.GiftTypes type, int amountToAdd)
    {
        this.m_Type = type;
        this.m_AmountToAdd = amountToAdd;
    }
}
