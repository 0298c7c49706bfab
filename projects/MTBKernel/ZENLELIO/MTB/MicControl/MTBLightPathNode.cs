using System;
using System.Collections;

using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// MTBLightPathNode represents a node in the light path tree.
	/// </summary>
	public class MTBLightPathNode : MTBCtrlIdent, ZENLELIO.MTB.Api.IMTBLightPathNode
	{
		/// <summary>
		/// A pair containing MTBCtrlComponent and MTBLightPathNode.
		/// </summary>
		public struct NodeInfo
		{
			/// <summary>
			/// Public API returns the component; internal traversal uses LightPathNode.
			/// </summary>
			public MTBCtrlComponent CtrlComponent; // return this when the user calls a public method
			public MTBLightPathNode LightPathNode; // use this internally

			public NodeInfo(MTBCtrlComponent	CtrlComponent,
							MTBLightPathNode	LightPathNode)
			{
				this.CtrlComponent = CtrlComponent;
				this.LightPathNode = LightPathNode;
			}
		}

		private NodeInfo		m_NodeInfo;
		private NodeInfo		m_Predecessor;
		private System.Collections.ArrayList	m_Successors;
		private System.Collections.ArrayList	m_SuccessorIsInLight;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="component">Controller component</param>
		public MTBLightPathNode(MTBCtrlComponent component)
		{
			// Each node holds its own NodeInfo so that a predecessor's successor list can locate
			// it in Remove through value equality.
			m_NodeInfo		= new NodeInfo(component, this);
			m_Successors	= new System.Collections.ArrayList();
			m_SuccessorIsInLight= new System.Collections.ArrayList();
		}

		/// <summary>
		/// Determines the predecessor component.
		/// </summary>
		public NodeInfo GetPredecessor()
		{
			return m_Predecessor;
		}

		/// <summary>
		/// Sets the predecessor component.
		/// </summary>
		public void SetPredecessor(NodeInfo nodeInfo)
		{
			m_Predecessor = nodeInfo;
		}

		/// <summary>
		/// Determines the successor components.
		/// </summary>
		public System.Collections.ArrayList GetSuccessors()
		{
			return m_Successors;
		}

		/// <summary>
		/// Adds a successor component.
		/// </summary>
		public void AddSuccessor(NodeInfo nodeInfo)
		{
			m_Successors.Add(nodeInfo);
			m_SuccessorIsInLight.Add(false);
		}

		/// <summary>
		/// Removes this node from the tree.
		/// </summary>
		public void Remove()
		{
			// Splices this node out: its successors move to the predecessor's list and point back
			// at the predecessor. This node's own lists are left as they are.
			ArrayList lds=null;
			ArrayList ldl=null;
			if(m_Predecessor.LightPathNode != null)
			{
				lds= m_Predecessor.LightPathNode.m_Successors;
				ldl= m_Predecessor.LightPathNode.m_SuccessorIsInLight;
				// ArrayList.IndexOf matches NodeInfo by struct value equality, comparing both
				// fields.
				int idx= lds.IndexOf(m_NodeInfo);
				if(idx >= 0)
				{
					lds.RemoveAt(idx);
					if(idx < ldl.Count)
						ldl.RemoveAt(idx);
				}
			}
			for(int i= 0; i<m_Successors.Count; ++i)
			{
				// With no predecessor, the successors become roots; their predecessor is set to
				// the empty NodeInfo.
				if (lds != null) 
				{
					lds.Add((NodeInfo)m_Successors[i]);
					ldl.Add(i < m_SuccessorIsInLight.Count ? m_SuccessorIsInLight[i] : false);
				}
				if(((NodeInfo)m_Successors[i]).LightPathNode != null)
				{
					((NodeInfo)m_Successors[i]).LightPathNode.m_Predecessor=m_Predecessor;
				}
			}
		}


		#region IMTBLightPathNode members
		public ZENLELIO.MTB.Api.IMTBComponent				Predecessor	{ get { return m_Predecessor.CtrlComponent; } }
		public ZENLELIO.MTB.Api.IMTBComponent[]			Successors	{ get
																	  {
																		  ZENLELIO.MTB.Api.IMTBComponent[] result = new Api.IMTBComponent[m_Successors.Count];
																		  for (int i=0;i<m_Successors.Count;i++)
																				result[i] = ((NodeInfo)m_Successors[i]).CtrlComponent;
																		  return result; 
																	  }
																   }
        /// <summary>
        /// AddSuccessor adds one flag per successor, so this array matches Successors by index.
        /// </summary>
        public bool[]      SuccessorIsInLight { get { return (bool[])m_SuccessorIsInLight.ToArray(System.Type.GetType("System.Boolean")); } }
		#endregion
		
	}
}
