/*
 * Renders a camera once into a texture and shows that snapshot on this object's renderer material.
 * Each enable waits m_WaitFrames frames, captures through a temporary render texture, then may
 * deactivate the camera's GameObject. Disabling destroys the snapshot, so re-enabling captures a
 * new one.
 */
using UnityEngine;
using System.Collections;

public class UIRenderTexture : MonoBehaviour
{
	public Camera m_RenderCam;
	public int m_Width = 512;
	public int m_Height = 512;
	public int m_WaitFrames = 5;
	public bool m_DisableCameraOnComplete = true;
	
	private Texture2D createdTexture;
	
	void OnEnable()
	{
		StartCoroutine( crWaitAndBuild( m_WaitFrames ) );
	}
	 
	void OnDisable()
	{
		if (createdTexture != null) 
		{  
			Destroy(createdTexture);
			createdTexture = null;
		}                                
	}
	
	IEnumerator crWaitAndBuild( int waitFrames )
	{
		for( int i = 0; i < waitFrames; i++ )
			yield return null;
		
		BuildTexture();
		
		if( m_DisableCameraOnComplete )
		{
			m_RenderCam.gameObject.SetActive( false );	
		}
	}
	
	void BuildTexture()
    {
		// RenderTexture for the camera
		RenderTexture rt = RenderTexture.GetTemporary(m_Width, m_Height);
		// RTImage takes both its size and its pixels from targetTexture, so the target must be
		// assigned before the call.
		m_RenderCam.targetTexture = rt;
		
		createdTexture = RTImage(m_RenderCam);
		m_RenderCam.targetTexture = null;
		RenderTexture.ReleaseTemporary(rt);
		GetComponent<Renderer>().material.mainTexture = createdTexture;

    }

    private static Texture2D RTImage(Camera cam)
    {
    
		// ReadPixels copies from RenderTexture.active, so the camera target is made active for the
		// read and the previous target is restored afterwards.
		RenderTexture currentActiveRT = RenderTexture.active;
 
        RenderTexture.active = cam.targetTexture;
		
        cam.Render();
 
        Texture2D image = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.ARGB32, false);
        image.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
        image.Apply();
		
        RenderTexture.active = currentActiveRT;
        return image;
    }
}
