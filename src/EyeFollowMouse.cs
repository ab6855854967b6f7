//作用与GameObject身上，让其跟随鼠标移动
using UnityEngine;

/// <summary>
/// Moves the object inside a rectangle around its starting local position, easing toward the mouse
/// while the left button is held and easing back home when it is released.
/// </summary>
public class EyeFollowMouse : MonoBehaviour {


	//变化系数
	public float radiusX = 1f;
	public float radiusY = 1f;
	//跟随阻尼
	public float followDamp = 2f;
	//回归阻尼
	public float backDamp = 10f;


	//记录初始本地坐标点
	private Vector3 m_StartPos = Vector3.zero;

	//用于计时的坐标系限制范围，基于初始位置形成偏移
	private float m_MinX;
	private float m_MinY;
	private float m_MaxX;
	private float m_MaxY;



	// Use this for initialization
	void Start () {
		//记录初始位置
		m_StartPos = transform.localPosition;
		// The start position is recorded once, so the limits are always measured from where the
		// object first sat.
		UpdateData ();
	}

	//根据偏移量计算坐标范围
	void UpdateData() {
		m_MaxX = m_StartPos.x + radiusX;
		m_MaxY = m_StartPos.y + radiusY;
		m_MinX = m_StartPos.x - radiusX;
		m_MinY = m_StartPos.y - radiusY;
	}

	// Update is called once per frame
	void Update () {

		// The limits are recomputed every frame, so changing radiusX or radiusY in the inspector
		// takes effect at once.
		UpdateData ();


		//点击则跟随，否则回归初始位置
		if (Input.GetMouseButton (0)) {
			//移动指向坐标
			Vector3 direction = Camera.main.ScreenToWorldPoint (Input.mousePosition) - transform.localPosition;
			// After normalizing, the step target is always one unit toward the cursor, however far
			// away the cursor is.
			direction = direction.normalized;
			Vector3 newPos = transform.localPosition + direction;

			//限制范围在坐标范围内跟随，得到两个点的方向
			newPos.x = Mathf.Clamp (newPos.x, m_MinX, m_MaxX);
			newPos.y = Mathf.Clamp (newPos.y, m_MinY, m_MaxY);
			newPos.z = transform.localPosition.z;

			//阻尼的作用就是让跟随有一个过程不显得那么生硬
			transform.localPosition = Vector3.Lerp (transform.localPosition, newPos, followDamp * Time.deltaTime);

		} else {
			// Lerp with factor backDamp × deltaTime closes part of the gap each frame; for
			// example, 10 × 0.016 covers 16% of the remaining distance.
			transform.localPosition = Vector3.Lerp (transform.localPosition, m_StartPos, backDamp * Time.deltaTime);
		}

	}
}
