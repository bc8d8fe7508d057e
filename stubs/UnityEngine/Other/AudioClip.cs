// Stand-in for Unity's UnityEngine.AudioClip (holds its name and length; plays nothing).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}
}
