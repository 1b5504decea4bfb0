using UnityEngine;

/// <summary>
/// Shows frames 01 to 04 at 0.2 s each, then destroys itself.
/// </summary>
public class breakChine : MonoBehaviour {
	public UISprite img;
	int num = 1;

	void Start () {
		motion();
	}

	void motion()
	{
		img.spriteName = "chain01_0" + num;
		num++;
		// num is incremented before the test, so frame 04 is shown for its 0.2 s before the
		// object goes, without a frame 05.
		if(num == 5)
			Destroy(gameObject, 0.2f);
		else
			Invoke("motion", 0.2f);
	}
}
