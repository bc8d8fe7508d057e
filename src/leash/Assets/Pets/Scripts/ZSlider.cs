/*
 * Exposes the wrapped Slider's value; m_Slider must be assigned before use.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZSlider : MonoBehaviour {

	public Slider m_Slider;
	
	public float value
	{
		get
		{
			return m_Slider.value;
		}
		
		set
		{
			m_Slider.value = value;
		}
	}
}
