/*
 * Picks the venue the player is in from the beacons BeaconManager reports. Awake keeps one
 * persistent instance, subscribes to BeaconManager's callbacks and downloads the venue list; until
 * it arrives no venue matches. activeVenue switches when a venue's beacon is found, or on an
 * update if the current venue has no active beacon, and clears when its last beacon is lost.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocationManager : MonoBehaviour 
{
	public static LocationManager Instance { get; private set; }

	public BeaconVenue activeVenue { get; private set; }

	List<BeaconVenue> beaconVenues;

	private void Awake()
	{
		if (Instance != null) 
		{
			DestroyImmediate(gameObject);
			return;
		}

		Instance = this;

		DontDestroyOnLoad(gameObject);

		// Subscribes only if BeaconManager's Awake already ran; otherwise no beacon callbacks
		// arrive here.
		if (BeaconManager.Instance != null)
		{
			BeaconManager.Instance.beaconFound += onBeaconFound;
			BeaconManager.Instance.beaconUpdated += onBeaconUpdated;
			BeaconManager.Instance.beaconLost += onBeaconLost;
		}

		StartCoroutine(fetchVenues());
	}

	private void OnDestroy()
	{
		if (BeaconManager.Instance != null)
		{	
			BeaconManager.Instance.beaconFound -= onBeaconFound;
			BeaconManager.Instance.beaconUpdated -= onBeaconUpdated;
			BeaconManager.Instance.beaconLost -= onBeaconLost;
		}
	}

	private IEnumerator fetchVenues()
	{
		var form = new WWWForm();
		form.AddField("Username", PlayerPrefs.GetString("PlayerUsername"));
		form.AddField("Json", "Json");

		Debug.Log("LocationManager Requesting: http://beacon-host.example/beacons.php");

		//Start the HTTP request
		var request = new WWW("http://beacon-host.example/beacons.php", form);

		//Wait for the response
		yield return request;

		//Response was successful
		if (!string.IsNullOrEmpty(request.text) && string.IsNullOrEmpty(request.error) && request.isDone)
		{
			// Reached only with non-empty text, no error and a finished request; each venue is
			// initialised before lookups use it.
			beaconVenues = JsonMapper.ToObject<List<BeaconVenue>>(request.text);

			Debug.Log("LocationManager Response: " + request.text);

			for (int i = 0; i < beaconVenues.Count; i++) 
			{
				beaconVenues[i].Init();
			}
		}
		else
		{
			//Either we got a response but it was an error, or we didn't get a response at all...
			Debug.LogWarning("LocationManager Error: " + request.error);
		}
	}

	private void onBeaconFound(Beacon beacon)
	{
		BeaconVenue venue = getVenue(beacon.instance);
		if (venue != null)
		{
			// A found beacon switches venues even while the old venue still has active beacons.
			activeVenue = venue;
		}
	}

	private void onBeaconUpdated(Beacon beacon)
	{
		// Updates cannot move the player away while the current venue still has an active beacon.
		if (isVenueActive(activeVenue))
		{
			return;
		}

		BeaconVenue venue = getVenue(beacon.instance);
		if (venue != null)
		{
			activeVenue = venue;
		}
	}

	private void onBeaconLost(Beacon beacon)
	{
		// BeaconManager removes the lost beacon first, so this check sees only the remaining ones.
		if (!isVenueActive(activeVenue))
		{
			activeVenue = null;
		}
	}

	private BeaconVenue getVenue(string instance)
	{
		if (beaconVenues == null)
		{
			return null;
		}

		// Returns the first venue listing the instance, or null before the list loads.
		return beaconVenues.FirstOrDefault(x => x.Beacons != null && x.ContainsBeacon(instance));
	}

	private bool isVenueActive(BeaconVenue venue)
	{
		if (venue == null || venue.Beacons == null || BeaconManager.Instance == null)
		{
			return false;
		}

		List<Beacon> activeBeacons = BeaconManager.Instance.activeBeacons;
		for (int i = 0; i < activeBeacons.Count; i++)
		{
			if (venue.ContainsBeacon(activeBeacons[i].instance))
			{
				return true;
			}
		}

		return false;
	}

}
