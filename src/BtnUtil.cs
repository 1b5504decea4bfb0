using UnityEngine;
using Billing;

/// <summary>
/// Store buttons: the button's name is the product to buy, and the target hears how it went.
/// </summary>
public class BtnUtil : MonoBehaviour {
	public void BtnClick (string productName, GameObject target) {
		Store.Purchase(productName, answer => {
			if(target == null) return;
			if(answer == PurchaseAnswer.Paid)
				target.SendMessage("buyComplete", SendMessageOptions.DontRequireReceiver);
			else if(answer == PurchaseAnswer.Cancelled)
				target.SendMessage("buyCancel", SendMessageOptions.DontRequireReceiver);
			else
				target.SendMessage("buyFailed", SendMessageOptions.DontRequireReceiver);
		});
	}
}
