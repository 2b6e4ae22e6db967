/*
 * Spawns ring images for a ripple effect. Start loads the Ring prefab from Resources and adds one
 * copy under Panel at once. A coroutine then adds another copy roughly every 0.33 seconds for as
 * long as the component runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class RippleEffect : MonoBehaviour {

	public RectTransform Panel;
	public RectTransform prefab;

	// Use this for initialization
	void Start () {
		// The loaded prefab replaces whatever was assigned to this field in the inspector.
		prefab = Resources.Load<RectTransform>("Prefabs/Ring");
		RectTransform panelImg = Instantiate<RectTransform>(prefab);
		panelImg.SetParent(Panel.transform, false);
		StartCoroutine(AddImages());
	}

	public IEnumerator AddImages() {
		float interval = 0.33f;
		float tempTime = 0;
		while (true) {
			yield return new WaitForEndOfFrame();
			// Time is summed frame by frame, so at 60 fps about 20 frames pass before each new
			// ring. The reset to 0 drops any excess beyond 0.33.
			tempTime += Time.deltaTime;
			if (tempTime >= interval) {
				RectTransform panelImg = Instantiate<RectTransform>(prefab);
				panelImg.SetParent(Panel.transform, false);
				tempTime = 0;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}


}
