/*
 * Shows the linked input's remaining characters, refreshed through the base class at rate 0.1, in
 * red at 15 or fewer: limit 140 with 130 typed shows red 10.
 */
using UnityEngine;

public class InputCounter : BetterMonoBehaviour<InputCounter> {
	
	public UIInput input;
	private UILabel label;
	
	private Color baseColor;
	
	void Awake() {
		label = GetComponent<UILabel>();
		baseColor = label.color;
		UpdateRate = 0.1f;
		UpdateMethod = Refresh;
	}
	
	private void Refresh() {
		if (input != null) {
			int remaining = input.characterLimit - input.value.Length;
			label.text = remaining.ToString();
			if (remaining <= 15) {
				label.color = Color.red;
			}
			else {
				label.color = baseColor;
			}
		}
	}
}
