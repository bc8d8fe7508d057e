/*
 * Describes objective trees as serializable data with a fixed depth: a Root holds Level1 nodes,
 * each Level1 holds Level2 nodes, and each Level2 holds Leaf objectives. Each of the three process
 * levels carries a ProcessingType, one optional single Leaf and a list of children. The
 * IProcessNode and ILeafNode interfaces let code walk and edit any level the same way, through
 * GetChildren, AddChild and RemoveChildAtIndex, without knowing the concrete level type.
 */
using System.Collections.Generic;
using System;

[Serializable]
public partial class ObjectiveTreeDefinition
{
	public interface ILeafNode : INode
	{
		Objective.Types Type { get; set; }
		int Count { get; set; }
		Objective.CountType CountType { get; set; }
		Leaf.RespawnInfo Respawn { get; set; }
	}

	/// <summary>
	/// GetChildren returns children typed as INode, so a caller can recurse through all levels;
	/// AddChild always appends a new default child of the next level down.
	/// </summary>
	public interface IProcessNode : INode
	{
		ObjectiveTree.ProcessingType ProcessType { get; set; }
		Leaf SingleObjective { get; set; }

		IEnumerable<INode> GetChildren();
		void AddChild();
		void RemoveChildAtIndex (int index);
	}

	[Serializable]
	public class Root : INode, IProcessNode
	{
		/// <summary>
		/// Only Root sets a starting ProcessingType of Parallel; Level1 and Level2 leave m_Type at
		/// the enum's default value.
		/// </summary>
		public ObjectiveTree.ProcessingType m_Type = ObjectiveTree.ProcessingType.Parallel;
		public Leaf m_SingleObjective = null;
		public List<Level1> m_MultipleObjectives = new List<Level1>(); 

		public ObjectiveTree.ProcessingType ProcessType {
			get { return m_Type; }
			set { m_Type = value; }
		}

		public Leaf SingleObjective {
			get { return m_SingleObjective; }
			set { m_SingleObjective = value; }
		}

		/// <summary>
		/// Example: Single with a null m_SingleObjective is invalid even if the list has entries,
		/// and any other type with an empty or null list is invalid.
		/// </summary>
		public bool IsValid {
			get {
				bool parallelValid = m_MultipleObjectives != null 
					                 && m_MultipleObjectives.Count > 0 
					                 && m_Type != ObjectiveTree.ProcessingType.Single;

				bool singleValid = m_SingleObjective != null
					               && m_Type == ObjectiveTree.ProcessingType.Single;
				
				return parallelValid || singleValid;
			}
		}

		/// <summary>
		/// Yields lazily and reads Count on each step, so the list is read when enumerated rather
		/// than when GetChildren is called.
		/// </summary>
		public IEnumerable<INode> GetChildren()
		{
			for (int i = 0; i < m_MultipleObjectives.Count; ++i)
			{
				yield return m_MultipleObjectives[i];
			}
		}

		public void AddChild()
		{
			m_MultipleObjectives.Add( new Level1() );
		}

		public void RemoveChildAtIndex(int index)
		{
			// Throws ArgumentOutOfRangeException unless index is between 0 and Count minus one.
			m_MultipleObjectives.RemoveAt( index );
		}
	}

	[Serializable]
	public class Level1 : INode, IProcessNode
	{
		public ObjectiveTree.ProcessingType m_Type;
		public Leaf m_SingleObjective = null;
		public List<Level2> m_MultipleObjectives = new List<Level2>();

		public ObjectiveTree.ProcessingType ProcessType {
			get { return m_Type; }
			set { m_Type = value; }
		}

		public Leaf SingleObjective {
			get { return m_SingleObjective; }
			set { m_SingleObjective = value; }
		}

		public IEnumerable<INode> GetChildren()
		{
			for (int i = 0; i < m_MultipleObjectives.Count; ++i)
			{
				yield return m_MultipleObjectives[i];
			}
		}

		public void AddChild()
		{
			m_MultipleObjectives.Add( new Level2() );
		}

		public void RemoveChildAtIndex(int index)
		{
			m_MultipleObjectives.RemoveAt( index );
		}
	}

	[Serializable]
	public class Level2 : INode, IProcessNode
	{
		public ObjectiveTree.ProcessingType m_Type;
		public Leaf m_SingleObjective = null;
		public List<Leaf> m_MultipleObjectives = new List<Leaf>();

		public ObjectiveTree.ProcessingType ProcessType {
			get { return m_Type; }
			set { m_Type = value; }
		}

		public Leaf SingleObjective {
			get { return m_SingleObjective; }
			set { m_SingleObjective = value; }
		}

		public IEnumerable<INode> GetChildren()
		{
			for (int i = 0; i < m_MultipleObjectives.Count; ++i) 
			{
				yield return m_MultipleObjectives[i];
			}
		}

		public void AddChild()
		{
			// Level2 is the deepest process level, so its children are Leaf objectives rather than
			// further process nodes.
			m_MultipleObjectives.Add( new Leaf() );
		}

		public void RemoveChildAtIndex(int index)
		{
			m_MultipleObjectives.RemoveAt( index );
		}
	}

	[Serializable]
	public class Leaf : INode, ILeafNode
	{
		[Serializable]
		public class RespawnInfo
		{
			public int                   m_LimitByMaxOnBoard  = 1;				// Max count of objective on board at any one time.
			public List<string>          m_ValidCoordinates   = new List<string>(); 		// These coordinates are read when creating the object a respawned objective 
		}

		public Objective.Types   m_Type      = Objective.Types.None;
		public int               m_Count     = 0;
		public Objective.CountType m_CountType;
		/// <summary>
		/// Created up front so a new Leaf has respawn settings unless Respawn is later set to null.
		/// </summary>
		public RespawnInfo       m_RespawnInfo = new RespawnInfo();

		public Objective.Types Type {
			get { return m_Type; }
			set { m_Type = value; }
		}

		public int Count {
			get { return m_Count; }
			set { m_Count = value; }
		}

		public Objective.CountType CountType {
			get { return m_CountType; }
			set { m_CountType = value; }
		}

		public RespawnInfo Respawn {
			get { return m_RespawnInfo; }
			set { m_RespawnInfo = value; }
		}
	}
}
