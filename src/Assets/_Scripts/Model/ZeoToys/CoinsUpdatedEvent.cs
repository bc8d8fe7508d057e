/*
 * This is an empty marker event that zUser.setInt raises after writing either coin key.
 */
using UnityEngine;

public class CoinsUpdatedEvent : ZGameEvent {

}
