/*
 * Tracks nearby beacons from the iBeacon receiver and raises found, updated and lost callbacks for
 * them. Awake keeps one persistent instance, subscribes to range and Bluetooth state events, then
 * initialises Bluetooth. Scanning and the once-a-second timeout sweep start only when a POWERED_ON
 * state arrives. Range reports add or replace entries in activeBeacons, and the sweep drops
 * entries whose lastSeen is too old.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BeaconManager : MonoBehaviour
{

	public Action<Beacon> beaconFound;
	public Action<Beacon> beaconLost;
	public Action<Beacon> beaconUpdated;

	/// <summary>
	/// Seconds after lastSeen before the sweep drops a beacon; with 30, a beacon last seen 31
	/// seconds ago goes on the next tick.
	/// </summary>
	public float beaconTimeOutDuration = 30f;

	private Coroutine sweep;

	public static BeaconManager Instance { get; private set; }

	public List<Beacon> activeBeacons { get; private set; }

	private void Awake()
	{
		// A later copy destroys itself before subscribing, so only the first instance gets
		// receiver and Bluetooth events.
		if (Instance != null) 
		{
			DestroyImmediate(gameObject);
			return;
		}

		Instance = this;

		DontDestroyOnLoad(gameObject);

		activeBeacons = new List<Beacon>();

		iBeaconReceiver.BeaconRangeChangedEvent += onBeaconRangeChanged;
		BluetoothState.BluetoothStateChangedEvent += onBluetoothStateChangedEvent;

		try
		{
			BluetoothState.Init();
		}
		catch (Exception ex)
		{
			Debug.LogWarning("BeaconManager Error" + Environment.NewLine + ex);
		}
	}

	private void onBluetoothStateChangedEvent(BluetoothLowEnergyState state)
	{
		switch (state)
		{
			case BluetoothLowEnergyState.POWERED_ON:
				Debug.Log(Time.time + " [Bluetooth] Bluetooth is powered on.");

				try
				{
					iBeaconReceiver.Scan();
					// One sweep coroutine for all POWERED_ON reports, so toggling Bluetooth does not
					// start another.
					if (sweep == null) sweep = StartCoroutine(removeTimedOutBeacons());
				}
				catch (Exception ex)
				{
					Debug.LogWarning("BeaconManager Error" + Environment.NewLine + ex);
				}

				break;
			case BluetoothLowEnergyState.POWERED_OFF:
				Debug.Log(Time.time + " [Bluetooth] Bluetooth is powered off.");
				break;
			case BluetoothLowEnergyState.TURNING_ON:
				Debug.Log(Time.time + " [Bluetooth] Bluetooth is tunring on.");
				break;
			case BluetoothLowEnergyState.TURNING_OFF:
				Debug.Log(Time.time + " [Bluetooth] Bluetooth is tunring off.");
				break;
			case BluetoothLowEnergyState.RESETTING:
				Debug.Log(Time.time + " [Bluetooth] Resetting Bluetooth.");
				break;
			case BluetoothLowEnergyState.UNAUTHORIZED:
				Debug.Log(Time.time + " [Bluetooth] You don't have the permission to use beacons.");
				break;
			case BluetoothLowEnergyState.UNSUPPORTED:
				Debug.Log(Time.time + " [Bluetooth] Your device doesn't support beacons.");
				break;
			case BluetoothLowEnergyState.UNKNOWN:
			default:
				Debug.Log(Time.time + " [Bluetooth] Unknown Error");
				break;
		}
	}

	private System.Collections.IEnumerator removeTimedOutBeacons()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);

			// Walks backwards because onBeaconLost removes the entry, which would shift unvisited
			// items into indexes already passed.
			for (int i = activeBeacons.Count - 1; i >= 0; i--)
			{
				if ((DateTime.Now - activeBeacons[i].lastSeen).TotalSeconds > beaconTimeOutDuration)
				{
					onBeaconLost(activeBeacons[i]);
				}
			}
		}
	}

	private void onBeaconRangeChanged(Beacon[] newBeacons)
	{
		Beacon beacon = null;
		foreach (Beacon newBeacon in newBeacons)
		{
			// Matches on instance only; a repeated sighting replaces the stored object, so the
			// update carries the new range data.
			beacon = getBeacon(newBeacon.instance);

			if (beacon != null)
			{
				// The index comes from the stored object, and onBeaconUpdated then resets lastSeen
				// on the replacement, restarting its timeout.
				activeBeacons[activeBeacons.IndexOf(beacon)] = newBeacon;
				onBeaconUpdated(newBeacon);
			}
			else
			{
				onBeaconFound(newBeacon);
			}
		}
	}

	private Beacon getBeacon(string instanceId)
	{
		for (int i = 0; i < activeBeacons.Count; i++)
		{
			if (activeBeacons[i].instance == instanceId)
			{
				return activeBeacons[i];
			}
		}

		return null;
	}

	private void onBeaconFound(Beacon beacon)
	{
		// Listeners run after the list changes, here and in onBeaconLost, so handlers reading
		// activeBeacons see the new state.
		activeBeacons.Add(beacon);
		executeAction(beaconFound, beacon);
	}

	private void onBeaconUpdated(Beacon beacon)
	{
		beacon.ResetLastSeen();
		executeAction(beaconUpdated, beacon);
	}

	private void onBeaconLost(Beacon beacon)
	{
		activeBeacons.Remove(beacon);
		executeAction(beaconLost, beacon);
	}

	/// <summary>
	/// Invokes the callback only when it has subscribers.
	/// </summary>
	private void executeAction(Action<Beacon> action, Beacon beacon)
	{
		Action<Beacon> method = action;
		if (method != null) method(beacon);
	}
}
