/*
 * A button that shows or hides a target object on each click; the target starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ToggleElement : MonoBehaviour
{
	public GameObject go;
	private bool visible = true;

	// Use this for initialization
	void Start ()
	{
		GetComponent<Button>().onClick.AddListener(() => { OnClick(); });
		// The visible flag starts true, so this first call flips it to false and hides go.
		OnClick();
	}

	private void OnClick()
	{
		visible = !visible;
		go.SetActive(visible);
	}

    public void SetState(bool toggle)
    {
        visible = toggle;
        go.SetActive(visible);
    }
    public bool GetState()
    {
        return visible;
    }
}
