/*
 * Draws the coloured ring around a lab node: the node creates it, links itself and sets the base
 * colour, and each FixedUpdate recomputes the displayed colour from the node's state.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabUpgradeContainerOutline : MonoBehaviour {
	public Image outlineImage;

	public LabUpgradeContainer labUpgradeContainer;

	public Color oreColor;

	public void SetColor(Color _color) {
		outlineImage.color = _color;
		oreColor = _color;
	}

	public void SetSprite(Sprite _sprite) {
		outlineImage.sprite = _sprite;
		GameEngine.FixImageWithSize(outlineImage, 165f);
	}

	public static LabUpgradeContainerOutline NewLabUpgradeContainerOutLine() {
		return Instantiate(Resources.Load<LabUpgradeContainerOutline>("Prefab/ui/labUpgradeContainerOutline"));
	}

	private void FixedUpdate() {
		Color currentColor = oreColor;
		if (labUpgradeContainer.moneyEnough) {
			// Lerp clamps t, so for half of each cycle the ring holds the ore colour and for the
			// rest it brightens up to halfway toward white.
			currentColor = Color.Lerp(oreColor, Color.white, Mathf.Cos(Time.time * 5) * 0.5f);
		}
		if (labUpgradeContainer.sellOut) {
			currentColor = LabUpgradeFeedback.CompletedColor(labUpgradeContainer);
		}
		outlineImage.color = currentColor;
	}
}
