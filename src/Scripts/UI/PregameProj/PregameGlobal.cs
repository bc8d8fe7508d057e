/*
 * Two ZGameEvent types that carry no data, so listeners can tell them apart only by their type.
 */
using UnityEngine;

public class DimmerAdded : ZGameEvent
{}

public class DimmerRemoved : ZGameEvent
{}
