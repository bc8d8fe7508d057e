/*
 * Two delegate types, each receiving a handle and callback data as raw IntPtr values.
 */
using System;

internal delegate void BridgeNetworkConnectionCallback(IntPtr handlePtr, IntPtr callbackDataPtr);

internal delegate void BridgeSynergyNetworkConnectionCallback(IntPtr handlePtr, IntPtr callbackDataPtr);
