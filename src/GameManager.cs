/// <summary>
/// A lazily created plain C# singleton that holds shared event-name constants for unlocking content
/// and levels, popups and progress updates.
/// </summary>
public class GameManager
{
	private static GameManager m_Instance = null;

	public const string         EVENT_UNLOCK_CONTENT = "event_unlock_content";
	public const string         EVENT_UNLOCK_LEVEL   = "event_unlock_level";
	public const string         EVENT_POPUP          = "event_popup";

	public const string EVENT_UIEVENT_SET_PROGRESS = "EVENT_UIEVENT_SET_PROGRESS";

	public static GameManager Instance
	{
		get{
			if(m_Instance == null){
				m_Instance = new GameManager();
			}
			return m_Instance;
		}
	}
}
