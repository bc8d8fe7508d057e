using leash.core.subsystems;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
	public void Start()
	{
		//Make sure to shutdown both gamesystems and singletons
		GameSystems.Instance.Shutdown();		
		Singleton.DestroySingletons();

		// The scene load starts only after both shutdown calls return.
		LoadPetsStartup();
	}

	public void LoadPetsStartup()
	{ 
		SceneManager.LoadScene( "pets" );
	}
}
