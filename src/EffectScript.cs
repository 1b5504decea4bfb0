/*
 * Moves an effect from its spawn position along a randomized curve to a fixed local point, then
 * destroys it. Start calls setTarget, which sets the step size and builds the curve in attack, and
 * Update advances t each frame until it passes lifeTime.
 */
using UnityEngine;

public class EffectScript : MonoBehaviour 
{
	public Bezier myBezier;
	private float t;
	private float addTime=0.02f;
	public float lifeTime=0.5f;
	private bool start=false;
	private Vector3 targetPos=new Vector3(0f,0f,0f);

	private bool test=false;
	// Use this for initialization
	void Start () {
		setTarget();
	}
	
	// Update is called once per frame
	void Update () 
	{

		if(start==false)return;
		Vector3 nextPos=myBezier.GetPointAtTime(t);
		transform.localPosition=nextPos;
		
		t+=addTime*1.2f;
		if(t>lifeTime)
		{
			if(test)
			{
				start=false;
				transform.localPosition=new Vector3(Random.Range(0,300),Random.Range(0,400),0f);
			}else
			{
				moveEnd();
			}

		}
	}
	public void setTarget()
	{

	
		targetPos=new Vector3(249f,-200f,0f);
		double dist=Dist(transform.localPosition,targetPos);
		// Effects that start farther away take smaller steps. At 500 units addTime is 0.016, so t
		// grows 0.0192 per frame and passes 0.5 after 27 frames.
		addTime=0.02f-0.002f*(float)dist/250;
		attack();

	}
	private void attack()
	{

		start=true;
		myBezier=new Bezier(transform.localPosition,Random.insideUnitSphere*500,Random.insideUnitSphere*0,targetPos);
	}
	
	// effect delete
	private void moveEnd()
	{
		start=false;
		Invoke("remove",0.3f);
	}
	void remove()
	{
		Destroy(gameObject);
	}

	private double Dist(Vector3 P1, Vector3 P2)
	{
		return Mathf.Sqrt((P1.x - P2.x) * (P1.x - P2.x) + (P1.y - P2.y) * (P1.y - P2.y));
	}
}
