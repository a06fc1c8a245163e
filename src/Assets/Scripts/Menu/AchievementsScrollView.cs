/*
 * Fills an adaptive scroll view with achievements. Enable lists visible achievements first, then
 * hidden ones, and resets the view. SetItem draws one row from its progress value. A clicked row
 * also runs UpdateElement, which marks that row complete in every main menu's achievements card.
 */
using UnityEngine;
using Daltebex;

public class AchievementsScrollView : AdaptiveScrollView<Achievement> {

	public Color LockedColor;
	public Color NormalColor;
	public Color CompletedColor;
	public Color PercentColor;

	public void Enable() {
		data = new System.Collections.Generic.List<Achievement>();
		// Two passes over the enum keep enum order within each group while placing visible
		// achievements before hidden ones.
		foreach(Achievement a in System.Enum.GetValues(typeof(Achievement)) as Achievement[]) {
			if(AchievementsManager.IsVisible(a)) {
				data.Add(a);
			}
		}

		foreach(Achievement a in System.Enum.GetValues(typeof(Achievement)) as Achievement[]) {
			if(!AchievementsManager.IsVisible(a)) {
				data.Add(a);
			}
		}

		Reset ();
	}

	public override void SetItem(Transform t, Achievement o) {
		AchievementsManager.AchievementData ad = new AchievementsManager.AchievementData (o);

		float percent = AchievementsManager.Progress[o];

		Transform progress = t.Find ("Progress");
		UISprite cs = t.Find("Icon").GetComponent<UISprite>();

		if (AchievementsManager.IsVisible (o)) {
			cs.color = Color.white;
		} else {
			cs.color = LockedColor;
		}

		UISprite ps = progress.GetComponent<UISprite>();
		UILabel pl = progress.Find("Percent").GetComponent<UILabel>();

		// Progress below 1 shows a partial fill, so 0.456 gives a fill of 0.456 and the label
		// "46%"; 1 or more shows full and completed.
		if (percent < 1) {
			ps.fillAmount = percent;
			ps.spriteName = "caricamento";

			pl.text = Mathf.RoundToInt(percent*100) + "%";
			pl.color = PercentColor;

			t.Find ("Back").GetComponent<UISprite> ().color = NormalColor;
		} else {
			ps.fillAmount = 1;
			ps.spriteName = "caricamento_completo";

			pl.text = "100%";
			pl.color = Color.white;

			t.Find ("Back").GetComponent<UISprite> ().color = CompletedColor;
		}

		t.Find("Title").GetComponent<UILabel>().text = ad.title;
		t.Find("Description").GetComponent<UILabel>().text = ad.description;

		var button = t.GetComponent<UIButton>();
		// Cleared first so repeated SetItem calls on the same row don't stack handlers; rows
		// without a handler also lose their collider.
		button.onClick.Clear();
		if (ad.onClick != null) {
			button.onClick.Add(ad.onClick);
			button.onClick.Add(new EventDelegate(UpdateElement));
			t.GetComponent<BoxCollider2D>().enabled = true;
			t.GetComponent<UIDragScrollView>().scrollView = scroll;
		}
		else
			t.GetComponent<BoxCollider2D>().enabled = false;

		// A number of zero or less leaves the icon's label blank.
		cs.transform.GetChild(0).GetComponent<UILabel>().text = ad.number > 0 ? ad.number.ToString () : string.Empty;
		cs.spriteName = ad.spriteName;
	}
	
	public override void SetLayout() {
		for(int i = 0; i < availableElements; i++) {
			// Rows are placed by their name parsed as an index: a row named "3" with gridHeight
			// 100 goes to y = -300.1. A non-numeric name makes int.Parse throw.
			elements[i].SetLocalPositionY(-int.Parse(elements[i].name) * gridHeight - 0.1f);
		}
	}

	public void UpdateElement() {
		

		for (int i = 0; i < UIElements.MainMenu.Length; i++) {
			// Finds the row by the clicked button's name in each main menu's card, so row names
			// must match across those views.
			var tw = UIElements.MainMenu [i].Find ("Achievements").Find ("Card").GetComponent<AchievementsScrollView> ().scrollview.Find (UIButton.current.name);

			Transform progress = tw.Find ("Progress");

			UISprite ps = progress.GetComponent<UISprite> ();
			UILabel pl = progress.Find ("Percent").GetComponent<UILabel> ();

			ps.fillAmount = 1;
			ps.spriteName = "caricamento_completo";

			pl.text = "100%";
			pl.color = Color.white;

			tw.Find ("Back").GetComponent<UISprite> ().color = CompletedColor;
		}
	}
}
