namespace Butcher.Game.Cutscenes
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityShared.Common;
    using UnityShared.Input;
    using UnityShared.Sound;
    public class BloodTitle : MonoBehaviour
    {
        [SerializeField]
		private GameObject melrilixLogo;

		[SerializeField]
		private GameObject burningTitlePart;

		[SerializeField]
		private GameObject bloodTitlePart;

		[SerializeField]
		private GameObject movingTitlePart;

		[SerializeField]
		private Image melrilixLogoImage;

		[SerializeField]
		private Renderer burningTitlePaletteAnimation;

		[SerializeField]
		private Renderer bloodCurtainPaletteAnimation;

		[SerializeField]
		private SpriteRenderer lightningFlash;

		[SerializeField]
		private Image movingButcherTitle;

		[SerializeField]
		private Vector2 finalTitlePosition;

		[SerializeField]
		private FMODAudioSource rain;

		[SerializeField]
		private FMODAudioSource thunder;

		[SerializeField]
		private ParticleSystem flameParticles;

		[SerializeField]
		private ParticleSystem bodyPartsParticles;
		private MaterialPropertyBlock mpb;

		private void Awake()
		{
			mpb = new MaterialPropertyBlock();
			mpb.SetFloat("_CustomTime", 0f);
		}

		private void OnCutsceneRun()
		{
			StartCoroutine(WaitForKeyToInterrupt());
			StartCoroutine(Cutscene());
		}

		private void OnCutsceneStop()
		{
			GameManager.Instance.State = GameState.MAIN_MENU;
        }
		
		private IEnumerator Cutscene()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			MusicSystem.Instance.Play ("menu/main_menu");
			Color melrilixColor = Color.white;
			melrilixColor.a = 0f;
			melrilixLogoImage.color = melrilixColor;
			for (int i = 0; i < 3; i++)
			{
				yield return frame;
			}
			GameManager.EndBeforeGameFix();
			melrilixLogo.SetActive(true);
			burningTitlePart.SetActive(false);
			bloodTitlePart.SetActive(false);
			movingTitlePart.SetActive(false);

			float time = Time.time;
			while (Time.time < time + 1.98f)
			{
				melrilixColor.a = Mathf.Min (1, melrilixColor.a + 0.10f);
				melrilixLogoImage.color = melrilixColor;
				yield return frame;
			}
			while (melrilixColor.a > 0f)
			{
				melrilixColor.a = Mathf.Max (0, melrilixColor.a - 0.10f);
				melrilixLogoImage.color = melrilixColor;
				yield return frame;
			}

			melrilixLogo.SetActive(false);
			burningTitlePart.SetActive(true);
			int maxTitleDuration = 60 * 4;
			for (int i = 0; i < maxTitleDuration; i++)
			{
				mpb.SetFloat("_CustomTime", 1.2f * i / maxTitleDuration - 0.2f);
				burningTitlePaletteAnimation.SetPropertyBlock(mpb);
				yield return frame;
			}
			yield return MusicSystem.Instance.WaitForMarker("lightning_strike");
			StartCoroutine(LightningFlash());
			burningTitlePart.SetActive(false);
			bloodTitlePart.SetActive(true);
			bodyPartsParticles.enableEmission = true;
			bodyPartsParticles.gameObject.SetActive(true);
			time = Time.time;
			float duration = 5f;
			float fadeTime = 1.5f;
			while (Time.time < time + duration)
			{
				mpb.SetFloat("_CustomTime", Time.time * 0.8f);
				if (Time.time > time + duration - fadeTime)
				{
					bodyPartsParticles.enableEmission = false;
					float fade = 1f - (Time.time - time - duration + fadeTime)/ fadeTime;
					mpb.SetColor("_Color", new Color(1, 1, 1, fade));
					rain.Volume = fade;
				}
				bloodCurtainPaletteAnimation.SetPropertyBlock(mpb);
				yield return frame;
			}
			bloodTitlePart.SetActive(false);
			movingTitlePart.SetActive(true);
			time = Time.time;
			Vector2 startTitlePosition = movingButcherTitle.transform.localPosition;

			while (Time.time < time + 0.8f)
			{
				movingButcherTitle.transform.localPosition = Vector2.Lerp(startTitlePosition, finalTitlePosition, (Time.time - time) / 0.8f);
				yield return frame;
			}

			yield return frame;
			yield return MusicSystem.Instance.WaitForMarker("enter_menu");
			GetComponent<Cutscene>().Stop();
		}

		private IEnumerator LightningFlash()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			lightningFlash.gameObject.SetActive(true);
			thunder.Play();
			flameParticles.Emit(1000);
			for (int i = 0; i < 4; i++)
			{
                yield return frame;
            }
			lightningFlash.gameObject.SetActive(false);
		}

		private IEnumerator WaitForKeyToInterrupt()
		{
			WaitForEndOfFrame frame = new WaitForEndOfFrame();

			while (!GameInput.IsGroupPressed(GameInput.menuSubmit) && !GameInput.IsGroupPressed(GameInput.menuCancel))
			{
				yield return frame;
			}
			GetComponent<Cutscene>().Stop();
		}
	}
}
