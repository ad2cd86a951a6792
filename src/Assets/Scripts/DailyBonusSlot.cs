using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyBonusSlot : MonoBehaviour
{
	public Animator anim;
	public Text dayCount;
	public List<Button> doors;
	public Image lightning;
	public Image bonusIcon;

	private void Start()
	{
		foreach (Button door in doors)
			door.onClick.AddListener(() => DailyDonusManager.instance.CollectBonus(this));
	}

	// isNew: collected just now (the doors then open by animation), else an earlier day's bonus
	public void Init(Sprite icon, bool isNew)
	{
		bonusIcon.sprite = icon;
		bonusIcon.gameObject.SetActive(true);
	}
}
