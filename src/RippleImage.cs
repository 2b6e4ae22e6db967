/*
 * Over about one second, scales its object up from near zero to full size while fading the Image
 * alpha from opaque to transparent, then destroys the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

class RippleImage: MonoBehaviour {
	void Start() {
		StartCoroutine(Ripple());
	}

	private IEnumerator Ripple() {
		float animTime = 1.0f;
		float tempTime = 0.0f;

		while (tempTime <= animTime) {
			yield return new WaitForEndOfFrame();

			tempTime += Time.deltaTime;
			// perc is the fraction of the second elapsed. For example, at 0.5 seconds both the
			// scale and the alpha are 0.5.
			float perc = tempTime/animTime;
			gameObject.transform.localScale = new Vector3(perc, perc, 1.0f);
			Color imgColor = gameObject.GetComponent<Image>().color;
			gameObject.GetComponent<Image>().color = new Color (
				imgColor.r, imgColor.g, imgColor.b, 
				1.0f - perc);
		}


		DestroyImmediate(gameObject);
	}
}
