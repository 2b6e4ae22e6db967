// Stands in for the iBeacon / Bluetooth LE plugin (Beacon, iBeaconReceiver, BluetoothState,
// BluetoothLowEnergyState): Bluetooth reports powered on; a beacon comes into range when the host
// calls iBeaconReceiver.BeaconInRange(instance) (its `beacon id` command).
using System;
using System.Collections.Generic;
using UnityEngine;

public enum BluetoothLowEnergyState
{
	UNKNOWN, RESETTING, UNSUPPORTED, UNAUTHORIZED, POWERED_OFF, POWERED_ON, TURNING_ON, TURNING_OFF
}

public class Beacon
{
	public Beacon(string instance)
	{
		this.instance = instance;
		ResetLastSeen();
	}

	/// <summary>The beacon's instance id, as the host typed it (the server lists "0x..." ids).</summary>
	public string instance { get; private set; }

	public DateTime lastSeen { get; private set; }

	public void ResetLastSeen()
	{
		lastSeen = DateTime.Now;
	}
}

public static class BluetoothState
{
	public delegate void BluetoothStateChanged(BluetoothLowEnergyState state);

	public static event BluetoothStateChanged BluetoothStateChangedEvent;

	/// <summary>The adapter is on: reports POWERED_ON to the subscribers.</summary>
	internal static void Reset()
	{
		BluetoothStateChangedEvent = null;
	}

	public static void Init()
	{
		var handler = BluetoothStateChangedEvent;
		if (handler != null) handler(BluetoothLowEnergyState.POWERED_ON);
	}
}

public static class iBeaconReceiver
{
	public delegate void BeaconRangeChanged(Beacon[] beacons);

	public static event BeaconRangeChanged BeaconRangeChangedEvent;

	/// <summary>True once Scan() is called; beacons come into range only while scanning.</summary>
	public static bool Scanning { get; private set; }

	public static void Scan()
	{
		Scanning = true;
	}

	/// <summary>A new run: not scanning, no subscribers left from the last run's objects.</summary>
	internal static void Reset()
	{
		Scanning = false;
		BeaconRangeChangedEvent = null;
	}

	/// <summary>
	/// Host: a beacon with this instance id comes into range; the receiver reports it with
	/// BeaconRangeChangedEvent (when scanning). Subscriber exceptions are reported, not thrown.
	/// </summary>
	public static void BeaconInRange(string instance)
	{
		if (!Scanning)
		{
			EngineHost.Say("beacon " + instance + ": not scanning (no BeaconManager started a scan)");
			return;
		}
		var handler = BeaconRangeChangedEvent;
		if (handler != null)
			EngineHost.Call(() => handler(new[] { new Beacon(instance) }));
	}
}
