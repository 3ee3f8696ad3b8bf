/*
 * Shows the injected inventory's lives, money and bullets in on-screen texts and keeps them
 * current. Start writes the initial values and then calls BindChanges, which subscribes to the
 * inventory's observables. Each change tweens the shown number from the current text to the new
 * value over half a second, and life and money changes also bounce their group transforms. When
 * lives become infinite, an infinity sign replaces the life text. AddTo ties every subscription to
 * this component's lifetime.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;
using Sirenix.OdinInspector;

public class InventoryDisplayBar : MonoBehaviour
{
	[SerializeField] private GameObject infinitySignGO;

	[Header("Texts")]
	[SerializeField] private TextMeshProUGUI lifeText;
	[SerializeField] private TextMeshProUGUI bulletsText;
	[SerializeField] private TextMeshProUGUI moneyText;

	[Space]
	[SerializeField] private Transform lifeGroupTransform;
	[SerializeField] private Transform moneyGroupTransform;
	
	[ShowInInspector, DisableInEditorMode]
	[Inject] private Inventory inventory;

	private void Start()
	{
		infinitySignGO.SetActive(inventory.hasInfiniteLives);
		lifeText.gameObject.SetActive(!inventory.hasInfiniteLives);
		
		// The texts must be written before BindChanges, because each later tween parses the
		// displayed text as its starting value.
		lifeText.text = inventory.hasInfiniteLives ? "--" : inventory.life.ToString();
		moneyText.text = inventory.money.ToString();
		bulletsText.text = inventory.bullets.ToString();
		
		BindChanges();
	}

	private void BindChanges()
	{
		if (!inventory.hasInfiniteLives)
		{
			var lifeChangedDisposable = inventory.LifeAsObservable()
				.Subscribe(life =>
				{
					var punchSequence = DOTween.Sequence();
					// Three 0.2 s punches are appended one after another, so the bounce lasts 0.6
					// s, with position and scale punched together through Join.
					var times = 3;
					for (int i = 0; i < times; i++)
					{
						punchSequence
							.Append(lifeGroupTransform.DOPunchPosition(Vector3.up * 5, 0.2f, 0, 1))
							.Join(lifeGroupTransform.DOPunchScale(Vector3.one * 0.05f, 0.2f, 0, 1));
					}
					
					// The count starts from the number on screen. With text "3" and a new life of
					// 5, it runs 3 to 5 over 0.5 s, and format "0" rounds each float step to a
					// whole number.
					DOTween.To(value => lifeText.text = value.ToString("0"), int.Parse(lifeText.text), life, 0.5f);
				})
				.AddTo(this);
			
			// The flag is polled every frame. First ends the stream at the first true, so the swap
			// happens once, and disposing the life subscription stops updates to the now-hidden
			// text.
			inventory.ObserveEveryValueChanged(inv => inv.hasInfiniteLives)
				.Where(hasInfiniteLives => hasInfiniteLives)
				.First()
				.Subscribe(_ =>
				{
					infinitySignGO.SetActive(true);
					lifeText.gameObject.SetActive(false);
					lifeChangedDisposable.Dispose();
				})
				.AddTo(this);
		}

		inventory.MoneyAsObservable()
			.Subscribe(money =>
			{
				var punchSequence = DOTween.Sequence();
				var times = 3;
				for (int i = 0; i < times; i++)
				{
					punchSequence
						.Append(moneyGroupTransform.DOPunchPosition(Vector3.up * 5, 0.2f, 0, 1))
						.Join(moneyGroupTransform.DOPunchScale(Vector3.one * 0.05f, 0.2f, 0, 1));
				}
				
				DOTween.To(value => moneyText.text = value.ToString("0"), int.Parse(moneyText.text), money, 0.5f);
			})
			.AddTo(this);

		inventory.BulletsAsObservable()
			.Subscribe(bullets => DOTween.To(value => bulletsText.text = value.ToString("0"), int.Parse(bulletsText.text), bullets, 0.5f))
			.AddTo(this);
	}
}
