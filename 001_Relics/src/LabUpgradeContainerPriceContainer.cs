/*
 * Small price label under a lab node, created once by the node; ShowText sets the text and colour
 * and reactivates the label after HideText.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabUpgradeContainerPriceContainer : MonoBehaviour {
	public Text priceText;

	public void ShowText(string _string, Color _color) {
		priceText.gameObject.SetActive(true);
		priceText.text = _string;
		priceText.color = _color;
	}

	public static LabUpgradeContainerPriceContainer NewLabUpgradeContainerPriceContainer() {
		return Instantiate(Resources.Load<LabUpgradeContainerPriceContainer>("Prefab/ui/labUpgradeContainerPrice"));
	}

	/// <summary>
	/// Hides the text object only; ShowText reactivates it.
	/// </summary>
	public void HideText() {
		priceText.gameObject.SetActive(false);
	}
}
