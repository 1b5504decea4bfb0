using UnityEngine;

/// <summary>
/// Destroys its own GameObject 0.4 seconds after it starts.
/// </summary>
public class T_Effect : MonoBehaviour 
{
	// Use this for initialization
	void Start () {
	    Invoke("remove",0.4f);
	}
	void remove()
	{
		Destroy(gameObject);
	}
}
