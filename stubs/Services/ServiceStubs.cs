// Stand-in plumbing for the phone services (achievements, ads, store, share sheet, Facebook):
// the host calls Install() at the start of each run, after EngineHost.DataPath is set.
using System;

namespace Stubs.Services
{
	public static class ServiceStubs
	{
		/// <summary>
		/// Store unpaid, no shares yet, achievements read back from DataPath, and the Facebook
		/// account from the FACEBOOK_ACCOUNT setting ("id;Full Name;email"; unset = no account,
		/// so a Facebook login is cancelled); the beacon receiver starts a new run unscanned.
		/// </summary>
		public static void Install()
		{
			StoreStandIn.Reset();
			ShareSheet.Reset();
			AchievementsStandIn.Load();
			UnityEngine.Advertisements.Advertisement.Reset();
			iBeaconReceiver.Reset();
			BluetoothState.Reset();
			FacebookStandIn.Reset(Environment.GetEnvironmentVariable("FACEBOOK_ACCOUNT"));
		}
	}
}
