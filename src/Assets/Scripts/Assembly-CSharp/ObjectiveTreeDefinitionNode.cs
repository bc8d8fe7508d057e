public partial class ObjectiveTreeDefinition
{
	/// <summary>
	/// A node of a level's objective tree: the root, a level of the tree (IProcessNode) or a leaf objective (ILeafNode).
	/// </summary>
	public interface INode
	{
	}
}
