// Stand-in for Unity's UI event system (UnityEngine.EventSystems.EventSystem); the scene holds one, the scripts only keep a reference.
namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
	}
}
