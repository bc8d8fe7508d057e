/// <summary>
/// Carries the inventory item of the power-up button that was selected.
/// </summary>
public class PowerupButtonSelectedEvent : ZGameEvent
{
   public PowerupButtonSelectedEvent(PowerupInventoryItem inventory)
   {
      m_Inventory = inventory;
   }
   
   public PowerupInventoryItem m_Inventory;
}

public class CancelPowerupEvent : ZGameEvent
{
}
