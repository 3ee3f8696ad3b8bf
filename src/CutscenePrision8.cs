using System.Collections;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using AudioSystemV2;
using UniRx;
using Debug = UnityEngine.Debug;

public class CutscenePrision8 : MonoBehaviour
{
	[Title("Abrir cancelas")]
	[FormerlySerializedAs("trigger")]
	public GenericInteractableTrigger alavancaTrigger;
	[Space]
	public Zombie[] zombiesToForceWalk;
	[Space]
	public Transform topMetalGridDoorTransform;
	public Transform bottomMetalGridDoorTransform;
	public GameObject roofGameObject;
	[Title("Dialogo pós cutscene")]
	public DialogData dialog;
	
	[Inject(Id = "audio.porta grade metal")] IAudioClipV2 openDoorClip;
	[Inject] Player player;
	[Space]
	public bool dontHideRoofInEditor = true;

	private bool isPlayerInsideTrigger;

	private CompositeDisposable disposables;

	private void Start()
	{
#if UNITY_EDITOR
		roofGameObject.SetActive(!dontHideRoofInEditor);
#else
		roofGameObject.SetActive(true); // o teto sempre ativo em outras plataformas
#endif
		
		alavancaTrigger.OnInteract.AddListener(RunOpenDoors);
		
		disposables = new CompositeDisposable()
			.AddTo(this);
	}

	[Button, DisableInEditorMode]
	private void RunOpenDoors()
	{
		StartCoroutine(OpenDoorsRoutine());
	}
	
	private IEnumerator OpenDoorsRoutine()
	{
		topMetalGridDoorTransform.DOMoveX(-1f, 0.3f);
		bottomMetalGridDoorTransform.DOMoveX(1f, 0.3f);

		for (int i = 0; i < 8; i++)
		{
			AudioSource source = new GameObject().AddComponent<AudioSource>();
			source.clip = openDoorClip.clip;
			source.pitch = Random.Range(0.5F, 1F);
			source.volume = 0.35f;
			source.Play();
			source.hideFlags = HideFlags.HideAndDontSave;
			Destroy(source.gameObject, openDoorClip.clip.length / source.pitch);
			
			yield return new WaitForSeconds(Random.Range(0f, 0.05f));
		}
		
		roofGameObject.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		var loop = ZombieLoop.Create(ZombieAction.Walk()) [0];
		foreach (var zombie in zombiesToForceWalk)
		{
			if(!zombie.isEating)
				zombie.DoTheFuckingTurn(loop).Subscribe();
		}
		
		yield return new WaitForSeconds(1f);
	}
}
