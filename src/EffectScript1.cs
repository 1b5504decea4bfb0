/*
 * Flies an effect along a randomized curve from its current local position to a block or a given
 * point. When a block was set, it tells a manager object to remove that block on arrival. Start
 * does nothing here, so setTarget or setTargetPos must be called before any motion begins.
 */
using UnityEngine;

public class EffectScript1 : MonoBehaviour 
{
	public Bezier myBezier;
	private float t;
	private float addTime=0.02f;
	public float lifeTime=0.5f;
	private bool start=false;
	private Vector3 targetPos=new Vector3(0f,0f,0f);

	private bool test=false;
	private Block_BG removeBlock;
	private GameObject manager;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(start==false)return;
		Vector3 nextPos=myBezier.GetPointAtTime(t);
		transform.localPosition=nextPos;
		
		t+=addTime*1f;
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
	public void setTarget(Block_BG block,GameObject delegater)
	{
		removeBlock=block;
		manager = delegater;
		targetPos=block.transform.localPosition;
		double dist=Dist(transform.localPosition,targetPos);
		// The step shrinks by 0.002 per 250 units of XY distance. At 250 units, addTime is 0.018
		// and t passes 0.5 after 28 frames.
		addTime=0.02f-0.002f*(float)dist/250;
		attack();
		
	}
	public void setTargetPos(Vector3 pos)
	{
		
		targetPos=pos;
		double dist=Dist(transform.localPosition,targetPos);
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
		if(manager != null)
        {
        	// boomBlock receives the block given to setTarget, and DontRequireReceiver stops a
        	// missing handler from raising an error.
        	manager.SendMessage("boomBlock", removeBlock, SendMessageOptions.DontRequireReceiver);
        }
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
