using System;

namespace LJ_Sec
{
	/// <summary>
	/// The kinds of node in a search tree
	/// </summary>
	public enum SearchTreeNodeType
	{
		And_Node,		// all children must match
		Or_Node,		// any one child may match
		Keyword_Node	// a word or phrase to look for
	}
}
