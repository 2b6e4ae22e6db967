using UnityEngine;
using PRIROFEN.SDKs.Facebook;

/// <summary>
/// Singleton that starts the Facebook login from a UI button.
/// </summary>
public class FacebookRegisterManager : Singleton<FacebookRegisterManager> {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
    /// <summary>
    /// Passes the tap to the Facebook profile manager, which performs the login.
    /// </summary>
    public void OpenFBLoginUI()
    {
        Debug.Log("FacebookProfileManager called");
        FacebookProfileManager.Instance.FBLogin();

    }
}
