/*
 * Close destroys the entire GameObject that carries this component.
 */
using UnityEngine;

public class UIFileSaveFailed : MonoBehaviour
{
   public void Close()
   {
      Destroy(gameObject);
   }
}
