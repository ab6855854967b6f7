using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class LogoController : MonoBehaviour, IPointerClickHandler {

	float m_sc;
	// Use this for initialization
	void Start () {
		m_sc = 1f;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Turned off for the whole squash sequence, 0.15 + 0.2 + 0.15 = 0.5 s, and back on when it
		// completes.
		enabled = false;
		AudioManager.Instance.PlayMusic("Home/femalelogo0011", 1f, false, true);
		Sequence m_seq = DOTween.Sequence();
		m_seq.Append(transform.DOScale(new Vector3(m_sc + 0.05f, m_sc - 0.05f, 1), 0.15f));
		m_seq.Append(transform.DOScale(new Vector3(m_sc - 0.05f, m_sc + 0.05f, 1), 0.2f));
		m_seq.Append(transform.DOScale(new Vector3(m_sc, m_sc, 1), 0.15f));
		m_seq.Play();
		m_seq.OnComplete(() => {
			enabled = true;
		});
		AudioManager.Instance.PlaySoundEffect("Home/logohit");
	}
}
