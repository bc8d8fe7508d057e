// Stand-in for Prime31's Prime31.AbstractManager (base of the plug-in's event managers); plain, does nothing.
namespace Prime31
{
	public abstract class AbstractManager : UnityEngine.MonoBehaviour
	{
	}
}
