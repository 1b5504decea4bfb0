/*
 * Plays the ScoreEff animation and destroys its object 0.7 seconds after Start.
 */
using UnityEngine;

public class scoreEff : MonoBehaviour 
{
	// Use this for initialization
	void Start () {
		GetComponent<Animation>().Play("ScoreEff");
	    Invoke("remove",0.7f);
	}

	void remove()
	{
		Destroy(gameObject);
	}
}
