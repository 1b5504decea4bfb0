using UnityEngine;

/// <summary>
/// Destroys its own GameObject one second after it starts.
/// </summary>
public class ClearEffect : MonoBehaviour 
{
	// Use this for initialization
	void Start () {
	    Invoke("remove",1);
	}
	void remove()
	{
		Destroy(gameObject);
	}
}
