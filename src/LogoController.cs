/*
 * Gives the logo a squash-and-stretch bounce when it is clicked: it plays music and a hit sound
 * and chains three scale tweens that end back at the base scale.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class LogoController : MonoBehaviour, IPointerClickHandler {

	float m_baseScale;
	// Use this for initialization
	void Start () {
		m_baseScale = 1f;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// A disabled component receives no pointer events, so clicks are ignored until the bounce
		// completes and the callback re-enables it.
		enabled = false;
		AudioManager.Instance.PlayMusic("Home/femalelogo0011", 1f, false, true);
		Sequence seq = DOTween.Sequence();
		seq.Append(transform.DOScale(new Vector3(m_baseScale + 0.05f, m_baseScale - 0.05f, 1), 0.15f));
		seq.Append(transform.DOScale(new Vector3(m_baseScale - 0.05f, m_baseScale + 0.05f, 1), 0.2f));
		seq.Append(transform.DOScale(new Vector3(m_baseScale, m_baseScale, 1), 0.15f));
		seq.Play();
		seq.OnComplete(() => {
			enabled = true;
		});
		AudioManager.Instance.PlaySoundEffect("Home/logohit");
	}
}
