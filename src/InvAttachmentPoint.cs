using UnityEngine;

/// <summary>
/// Attachment point for equipped items. Spawns the specified prefab as a child.
/// </summary>

[AddComponentMenu("NGUI/Examples/Item Attachment Point")]
public class InvAttachmentPoint : MonoBehaviour
{
	/// <summary>
	/// The equipment slot must match the attachment point in order for the model to be attached.
	/// </summary>

	public InvBaseItem.Slot slot;

	GameObject mPrefab;
	GameObject mChild;

	/// <summary>
	/// Attach the specified prefab to this skeleton bone.
	/// </summary>

	public GameObject Attach (GameObject prefab)
	{
		// Passing the same prefab again does nothing and returns the existing child.
		if (mPrefab != prefab)
		{
			mPrefab = prefab;

			// Any previous child is destroyed before the new prefab is spawned, so only one model
			// is attached.
			if (mChild != null) Destroy(mChild);

			if (mPrefab != null)
			{
				Transform t = transform;
				mChild = (GameObject)Instantiate(mPrefab, t.position, t.rotation);
				Transform b = mChild.transform;
				// The local transform is reset after parenting, so the model sits exactly on the
				// point at unit scale.
				b.parent = t;
				b.localPosition = Vector3.zero;
				b.localRotation = Quaternion.identity;
				b.localScale = Vector3.one;
			}
		}
		return mChild;
	}
}
