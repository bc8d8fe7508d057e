/// <summary>
/// The ToggleGroups of a prefab built into a screen whose own ToggleGroups (the controller) drives it: once
/// SetController is called, the controller shows and hides this prefab's objects with its groups of the same
/// names. A bridge shows no group by itself.
/// </summary>
public class ToggleGroupsBridge : ToggleGroups
{
	private ToggleGroups m_Controller;

	public void SetController(ToggleGroups controller)
	{
		if (controller == null || controller == this || controller == m_Controller)
		{
			return;
		}
		m_Controller = controller;
		controller.Join(m_Groups);
	}

	protected override void Start()
	{
	}
}
