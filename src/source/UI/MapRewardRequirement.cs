using System;

/// <summary>
/// A condition a map reward chest needs before it can be collected, with its parameter
/// (stars collected in the chapter, friends invited, carrots gathered in the event).
/// </summary>
[Serializable]
public class MapRewardRequirement
{
	public enum RequirementType
	{
		invalid = -1,
		StarCount = 0,
		InviteFriends = 1,
		Carrots = 2,
	}

	public RequirementType m_Requirement;
	public int m_Parameter;

	public MapRewardRequirement(RequirementType requirement, int parameter)
	{
		m_Requirement = requirement;
		m_Parameter = parameter;
	}

	// From the app config's requirement definition (its type is the enum's number).
	public MapRewardRequirement(leash.core.config.model.MapRewardRequirementDefinition definition)
	{
		m_Requirement = Enum.IsDefined(typeof(RequirementType), definition.requirementType)
			? (RequirementType)definition.requirementType
			: RequirementType.invalid;
		m_Parameter = definition.requirementParam;
	}
}
