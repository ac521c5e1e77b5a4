/*
 * Drives a step-by-step DNS lookup as a tree of nodes, one level per step. Each node holds the
 * full name being resolved, the part of it that keys the node among its siblings, the chain of
 * nameserver authority records to query, and any resolved target record. The step methods
 * (ApplyMessage, ResolveTarget, NextAuthority, NextTarget, ResolveAuthorityIp) return the node to
 * work on next: a new child under a chosen authority, this node once resolved, or a node from
 * Tree.LookupFromRoot. When a nameserver's address must be looked up first, the new lookup keeps a
 * reference to the waiting node and reports back through ResolveViaPending. A separate cache tree
 * under Tree.m_objCacheRoot is searched with FindNode, and matches are copied in with CopyFrom.
 * Clone, merge, expiry and trace methods copy, combine, age and print these trees.
 */
using System;
using System.Text;
using System.Net;

using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;

namespace GarlaDor.Dns
{
	/// <summary>
	/// A node's place in the tree is set by Depth, assigned by whoever creates it, and by the name
	/// part in m_arrHostName2Resolve, which is also its key in the parent's Children.
	/// </summary>
	public class DnsNode : ITextSink
	{
		/// <summary>
		/// Children are stored under their name-part byte arrays (Add/Contains/Get by key) and are
		/// also read by position with Get(i) in the recursive walks.
		/// </summary>
		public DnsNodeList Children = null;
		public DnsTree Tree = null;

		public DnsNode Parent = null;
		/// <summary>
		/// Starts at -1 and is set by the creator; a child made here gets this node's Depth + 1.
		/// Depth * 2 is subtracted from the name's Count to pick this node's name part, and from
		/// Depth 3 on the full name is used.
		/// </summary>
		public int Depth = -1;	// Node Index
		/// <summary>
		/// Full name of the current lookup. SetHostName2Resolve replaces it, and CloneShallow does
		/// not copy it, so clones keep this empty instance.
		/// </summary>
		private DnsName m_objHostName2Resolve = new DnsName();	// Target to resolve
		/// <summary>
		/// Name part for this node's depth, as produced by GetHostName2Resolve. It is compared in
		/// FindNode and used as the key when this node is added to a parent's Children.
		/// </summary>
		public byte[] m_arrHostName2Resolve = null;
		public ushort m_nTargetType2Resolve = 0;
		/// <summary>
		/// Head of the current position in a record chain linked by m_objNext. The step methods
		/// move it forward to pick the next nameserver to ask.
		/// </summary>
		public DnsRecord NsAuthority = null;	// H/O authority
		private ushort m_nDnsClassIN = 1;		// DNS Class Field, I/E: IN = 1, CH = 2, HS = 3, ANY = 255
		private ushort m_nDnsTypeNS  = 2;		// DNS Type Field, I/E: A = 1, CNAME = 5, PTR = 12, SRV = 33
		private ushort m_nDnsTypeA   = 1;
		private ushort m_nDnsTypeCNAME   = 5;
		public bool Expired = false;				// Bool if expired time to live.
		/// <summary>
		/// Stored in m_nCurrentPendingId when this node starts a root lookup for its nameserver's A
		/// record. CreateChildNode checks it on the pending node to pick its second branch.
		/// </summary>
		private ushort PENDING_4AuthLookup = 1;
		private ushort m_nCurrentPendingId = 0;
		/// <summary>
		/// Node waiting on this lookup. Results are passed to it through ResolveViaPending, and
		/// children inherit it in CreateChildNode.
		/// </summary>
		private DnsNode m_objPendingNode = null;	// Type 1 DnsNode Pending on resolution
		/// <summary>
		/// Passed to IsExpired as the start time for TTL checks. The clone methods carry it over,
		/// so copies age from the original node's creation time.
		/// </summary>
		public DateTime INIT_TIMESTAMP = DateTime.Now;	// TS - To check for expired time2live.
		public bool Resolved = false;	// Is Active Node!
		/// <summary>
		/// Set only by CopyFrom. CanExpand returns false for any node where it is still false.
		/// </summary>
		public bool IsCopy = false;	// Is Cached Node!
		public DnsRecord ResolvedTarget = null;	// Target Auth if Cached Node!
		public bool IsCname = false;	// Is target type the queried type (bool)!

		/// <summary>
		/// Private and empty, so Tree and Children stay null. Outside code must use a constructor
		/// that supplies a tree.
		/// </summary>
		DnsNode()
			{
		}


		/// <summary>
		/// Depth stays -1 and the name fields stay unset until the caller sets Depth and calls a
		/// SetHostName2Resolve overload.
		/// </summary>
		public DnsNode(DnsTree dnsTree, DnsNode objDnsNodeParent)
		{
			// Constructor
			this.Tree = dnsTree;
			this.Parent = objDnsNodeParent;
			this.Children = new DnsNodeList();
		}


		/// <summary>
		/// Same as the two-argument constructor, but also records the node that waits on this
		/// lookup.
		/// </summary>
		public DnsNode(DnsTree dnsTree, DnsNode objDnsNodeParent, DnsNode objDnsNodePending)
		{
			// Constructor
			this.Tree = dnsTree;
			this.Parent = objDnsNodeParent;
			this.Children = new DnsNodeList();
			this.m_objPendingNode = objDnsNodePending;
		}


		public DnsNodeList GetChildren()
		{
			// Returns then EnumRefList of sub dnsNode objects.
			return this.Children;
		}


		/// <summary>
		/// Counts every node below this one, not this node itself. Each child's subtree count is
		/// added first, then the number of direct children. Example: one child with two leaf
		/// children gives 2 + 1 = 3. A child subtree that returned -1 is skipped. An exception here
		/// makes the result -1.
		/// </summary>
		public int CountDescendants()
		{
			// Returns the sub node count
			int m_nSubNodeCnt = 0;

			try
			{
				for (int i = 0; i < this.Children.Count(); i++)
				{
					DnsNode subNode = (DnsNode)this.Children.Get(i);
					int subCount = subNode.CountDescendants();
					if (subCount >= 0)
					{
						m_nSubNodeCnt = m_nSubNodeCnt + subCount;
					}
				}
				m_nSubNodeCnt = m_nSubNodeCnt + this.Children.Count();
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				m_nSubNodeCnt = -1;
			}

			return m_nSubNodeCnt;
		}


		/// <summary>
		/// Counts unexpired nodes below this one. An expired child is not counted, and its subtree
		/// is not visited at all, even if it holds unexpired nodes. Example: children A (unexpired,
		/// with 2 unexpired leaves) and B (expired, with 5 leaves) give 3. An exception makes the
		/// result -1.
		/// </summary>
		public int CountUnexpired()
		{
			// Checks if dnsNode is expired, then the count..
			int m_nUnexpiredSubNodeCnt = 0;
 
			try
			{
				for (int i = 0; i < this.Children.Count(); i++)
				{
					DnsNode subNode = (DnsNode)this.Children.Get(i);
					if (subNode.Expired == false)	// dnsNode.bExpired
					{
						m_nUnexpiredSubNodeCnt++;

						int subCount = subNode.CountUnexpired();
						if (subCount >= 0)
						{
							m_nUnexpiredSubNodeCnt = m_nUnexpiredSubNodeCnt + subCount;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				m_nUnexpiredSubNodeCnt = -1;
			}

			return m_nUnexpiredSubNodeCnt;
		}


		/// <summary>
		/// Searches this subtree for a node whose name part matches the one computed for the node's
		/// own depth, that is not expired, and whose Depth equals nodeIndex. A node that does not
		/// match, or is expired, ends the search down its branch. Children are tried in order until
		/// one returns a result. Any exception is logged, and null is returned, so the caller's
		/// loop moves on to the next sibling.
		/// </summary>
		public DnsNode FindNode(DnsName objHostName2Resolve, int nodeIndex)
		{
			DnsNode result = null;

			try
			{
				bool continueTraversal = false;
				// Passing -1 makes GetHostName2Resolve derive the index from this node's Depth, so
				// each level compares its own part of the name.
				byte[] arr2Compare = this.GetHostName2Resolve(objHostName2Resolve, -1);

				if (this.EqualsHostName(arr2Compare))
				{
					if (!this.Expired)	// expired
					{
						// Compare NodeIndex and return if match!
						if (nodeIndex == this.Depth)
						{
							result = this;
						}
						continueTraversal = true;
					}
				}

				// Find in Sub Nodes
				for (int i = 0; i < this.Children.Count() && result == null && continueTraversal != false; i++)
				{
					DnsNode subNode = (DnsNode)this.Children.Get(i);
					result = subNode.FindNode(objHostName2Resolve, nodeIndex);
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				result = null;
			}
 
			return result;
		}


		/// <summary>
		/// Same walk as the overload above, but the match condition is CountRemainingLabels being 0
		/// instead of a given depth. Example: with Count 6, a Depth 1 node gives 6 - 2 = 4, so the
		/// search goes deeper; any node at Depth 3 or more gives 0 and matches.
		/// </summary>
		public DnsNode FindNode(DnsName objHostName2Resolve)
		{
			DnsNode result = null;

			try
			{
				bool continueTraversal = false;

				byte[] arr2Compare = this.GetHostName2Resolve(objHostName2Resolve, -1);
				if (this.EqualsHostName(arr2Compare))
				{
					if (!this.Expired)
					{
						// Determine the next IndexOf Hostname2Resolve.
						int nodeIndex = this.CountRemainingLabels(objHostName2Resolve);

						if (nodeIndex == 0)
						{
							result = this;
						}
						continueTraversal = true;
					}
				}

				// Find in Sub Nodes
				for (int i = 0; i < this.Children.Count() && result == null && continueTraversal != false; i++)
				{
					DnsNode subNode = (DnsNode)this.Children.Get(i);
					result = subNode.FindNode(objHostName2Resolve);
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				result = null;
			}
 
			return result;

		}


		/// <summary>
		/// Decides whether a node copied from the cache still needs expanding. Only copied,
		/// unresolved nodes can return true. The result is false when there is no resolved target
		/// and Count - Depth * 2 is exactly 0. Unlike CountRemainingLabels, this math has no Depth
		/// &gt; 2 clamp. Example: Count 6, Depth 3 gives 0, so the result is false if
		/// ResolvedTarget is null.
		/// </summary>
		public bool CanExpand()
		{
			bool m_bSearchDependonCache = false;

			try
			{
				if (this.IsCopy)
				{
					if (!this.Resolved)
					{
						int m_nNodeIndex = this.Depth * 2;
						int m_nMessage2ResolveTemp = this.m_objHostName2Resolve.Count - m_nNodeIndex;

						if ((this.ResolvedTarget == null) && (m_nMessage2ResolveTemp == 0))
						{
							m_bSearchDependonCache = false;
						}
						else if (this.Depth < 50)
						{
							m_bSearchDependonCache = true;
						}
						else
						{
							// At Depth 50 or more, the tree's lookup is aborted and false is
							// returned, which limits expansion driven by the cache.
							this.Tree.Abort();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
			}

			return m_bSearchDependonCache;
		}


		/// <summary>
		/// Copies the authority, target and CNAME flag from a cache node by reference, so both
		/// nodes share the same record objects. The name, depth, Resolved flag and children are
		/// left unchanged.
		/// </summary>
		public void CopyFrom(DnsNode objSrcNode)
		{
			try
			{
				this.NsAuthority = objSrcNode.NsAuthority;
				this.ResolvedTarget = objSrcNode.ResolvedTarget;
				this.IsCname = objSrcNode.IsCname;

				// Set flag, used for caching response
				this.IsCopy = true;
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
			}
		}


		/// <summary>
		/// Builds one line of cache text from this node's depth and names and from objSrcNode's
		/// records. Indentation starts at i = 1, so a Depth 1 node gets no tab. With no source
		/// authority, it shows the active nameserver from GetNameserver.
		/// </summary>
		public void BuildDebugInfo(DnsNode objSrcNode)
		{
			// Used by cache
			try
			{
				StringBuilder m_sbNodeInfo = new StringBuilder();

				// Tabs for indexed
				for (int i = 1; i < this.Depth; i++)
				{
					m_sbNodeInfo.Append("\t");
				}

				m_sbNodeInfo.Append("CACHE DATA ");

				if (this.m_objHostName2Resolve != null)
				{
					byte[] m_byteTarget2Resoveln = this.m_objHostName2Resolve.GetByteStream();
					m_sbNodeInfo.Append("\tINDEX: " + this.Depth.ToString() +
						" TARGET 2 RESOLVE: " + System.Text.Encoding.ASCII.GetString(m_byteTarget2Resoveln));
				}

				if (this.m_arrHostName2Resolve != null)
				{
					m_sbNodeInfo.Append("\tHOSTNAME: " +
						System.Text.Encoding.ASCII.GetString(this.m_arrHostName2Resolve));
				}

				if (objSrcNode.NsAuthority != null)
				{
					m_sbNodeInfo.Append("\tNS AUTH: " + objSrcNode.NsAuthority.ToTraceString());
					if (objSrcNode.NsAuthority.m_objAddress != null)
					{
						m_sbNodeInfo.Append("\tNS IP ADDR: " + objSrcNode.NsAuthority.m_objAddress.ToTraceString());
					}
				}
				else
				{
					m_sbNodeInfo.Append("\tNAMESERVER: " + this.GetNameserver().ToString());
				}

				if (objSrcNode.ResolvedTarget != null)
				{
					m_sbNodeInfo.Append("\tRESOLVED TARGET: " + objSrcNode.ResolvedTarget.ToTraceString());
					if (objSrcNode.ResolvedTarget.m_objAddress != null)
					{
						m_sbNodeInfo.Append("\tNS IP ADDR: " + objSrcNode.ResolvedTarget.m_objAddress.ToTraceString());
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
			}
		}


		/// <summary>
		/// Builds an INFO line from logdetail. Any exception during this is swallowed.
		/// </summary>
		public void LogInfo(string TlntSessionId, string logdetail)
		{
			try
			{
				// Trace details
				StringBuilder sbTrcDetail = new StringBuilder();
				sbTrcDetail.Append("\n\nINFO:\t");
				sbTrcDetail.Append(logdetail);
			}
			catch (Exception)
			{

			}
		}


		/// <summary>
		/// Merges another node's children into this one by name-part key. A key that already exists
		/// is merged recursively. A missing key gets the source node object itself added, not a
		/// copy, keeping its own Parent and Tree. The loop continues after a failed recursive
		/// merge, but the result becomes false. An exception also makes the result false.
		/// </summary>
		public bool MergeChildren(DnsNode objDnsNode2Update)
		{
			bool m_bUpdateSuccess = true;

			try
			{
				DnsNodeList arrSrcSubNodes = objDnsNode2Update.GetChildren();

				for (int i = 0; i < arrSrcSubNodes.Count(); i++)
				{
					DnsNode srcSubNode = (DnsNode)arrSrcSubNodes.Get(i);

					if (this.Children.Contains(srcSubNode.m_arrHostName2Resolve))
					{
						DnsNode existingNode = (DnsNode)this.Children.Get(srcSubNode.m_arrHostName2Resolve);
						bool m_bUpdate = existingNode.MergeChildren(srcSubNode);
						if (!m_bUpdate)
						{
							m_bUpdateSuccess = m_bUpdate;
						}
					}
					else
					{
						// delete dnsNode!
						if (srcSubNode.Depth == 1)	// bCacheNode
						{
							srcSubNode.ExpireAuthority();
						}

						// not present addDnsNode!						
						this.Children.Add(srcSubNode.m_arrHostName2Resolve, srcSubNode);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				m_bUpdateSuccess = false;
			}

			return m_bUpdateSuccess;
		}


		/// <summary>
		/// Only calls DropExpired on this node's authority record. Children are not touched, and
		/// exceptions are swallowed.
		/// </summary>
		public void ExpireAuthority()
		{
			// Deletes all subdns of this node..
			try
			{
				if (this.NsAuthority != null)
				{
					this.NsAuthority.DropExpired();
				}
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Marks expired nodes in this subtree and returns how many were found expired in this
		/// pass, including ones already flagged. A lifetime of 0 checks every node. A positive
		/// lifetime checks only nodes below Depth 1. A negative lifetime checks no node but still
		/// walks the children. Example: with lifetime 300, a Depth 1 node is skipped and its Depth
		/// 2 child is checked.
		/// </summary>
		public int ExpireMatching(long TmOfReq, int dnsTreeCacheLifeTime)
		{
			bool m_bExpired = false;
			int expiredCount = 0;

			try
			{
				if ((dnsTreeCacheLifeTime == 0) || ((dnsTreeCacheLifeTime > 0) && (this.Depth > 1)))
				{
					if (this.NsAuthority != null)
					{
						// A node counts as expired if its authority reports expiry against
						// INIT_TIMESTAMP. The target is checked only when the authority has not
						// expired.
						m_bExpired = this.NsAuthority.IsExpired(this.INIT_TIMESTAMP, TmOfReq, dnsTreeCacheLifeTime);
					}

					if ((!m_bExpired) && (this.ResolvedTarget != null))
					{
						m_bExpired = this.ResolvedTarget.IsExpired(this.INIT_TIMESTAMP, TmOfReq, dnsTreeCacheLifeTime);
					}

					if (m_bExpired)
					{
						expiredCount++;
						this.Expired = true;
					}
				}
				
				// The walk goes into expired children as well, so their descendants are flagged
				// and counted too.
				for (int i = 0; i < this.Children.Count(); i++)
				{
					DnsNode subNode = (DnsNode)this.Children.Get(i);

					int ExpCnt = subNode.ExpireMatching(TmOfReq, dnsTreeCacheLifeTime);
					expiredCount = expiredCount + ExpCnt;
				}

			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
			}

			return expiredCount;
		}


		/// <summary>
		/// Creates or reuses the next-level node for this node's full name, using this node's
		/// current authority and target type (see CreateChildNode).
		/// </summary>
		public DnsNode AddChildFor(DnsRecord objRR)
		{
			// Traverse tree to check if new DnsNode
			return this.CreateChildNode(this.m_objHostName2Resolve, objRR);
		}


		/// <summary>
		/// Dumps this node, then each child subtree in order, so the output is depth-first with
		/// parents before children.
		/// </summary>
		public void TraceTree(string traceFile)
		{
			// Prints DnsNode as string
			try
			{
				this.TraceDump(traceFile);

				for (int i = 0; i < this.Children.Count(); i++)
				{
					DnsNode subNode = (DnsNode)this.Children.Get(i);
					subNode.TraceTree(traceFile);
				}
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Produces the same output as TraceTree.
		/// </summary>
		public void WriteLine(string traceFile)
		{
			// Prints DnsNode as string
			try
			{
				TraceTree(traceFile);
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Copies only the branch that follows the given name. This node is cloned shallowly. If
		/// CountRemainingLabels is above 0, the child keyed by the name part at that count minus
		/// one is copied recursively and added under that key. The copied root has a null Parent,
		/// and an exception returns null.
		/// </summary>
		public DnsNode CopyPath(DnsTree objParentDnsTree, DnsName objHostName2Resolve)
		{
			// Deep copy of DnsNode
			DnsNode result = null;

			try
			{
				result = CloneShallow(objParentDnsTree);

				int intIndex = this.CountRemainingLabels(objHostName2Resolve);
				if (intIndex > 0)
				{
					intIndex--;

					byte[] byte2Resolve = GetHostName2Resolve(objHostName2Resolve, intIndex);

					if (this.Children.Contains(byte2Resolve))
					{
						DnsNode existingNode = (DnsNode)this.Children.Get(byte2Resolve);
						DnsNodeList arrSubNodes = result.GetChildren();

						// add subnode
						DnsNode copiedNode = existingNode.CopyPath(objParentDnsTree, objHostName2Resolve);
						arrSubNodes.Add(byte2Resolve, copiedNode);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				result = null;
			}

			return result;
		}


		/// <summary>
		/// Makes a new node in objParentDnsTree with a null Parent and no children. It copies
		/// Depth, deep copies of both records, a copy of the name-part bytes, IsCname and
		/// INIT_TIMESTAMP. The full name, target type, pending node and the Resolved, IsCopy and
		/// Expired flags are not copied. If m_arrHostName2Resolve is null, the Length access
		/// throws, and the error is logged with null returned.
		/// </summary>
		public DnsNode CloneShallow(DnsTree objParentDnsTree)
		{
			// Deep copy of DnsNode
			DnsNode result = null;

			try
			{
				// set parent dnsTree and parent dnsNode
				result = new DnsNode(objParentDnsTree, null);

				// Set node Index
				result.Depth = this.Depth;

				// Set resources
				DnsRecord rrNsAuth = null;
				if (this.NsAuthority != null)
				{
					rrNsAuth = this.NsAuthority.DeepCopy();

					if (result.Depth == 1)
					{
						// At Depth 1, expired records are dropped from the copied authority chain.
						// Other depths keep the whole copy.
						rrNsAuth.DropExpired();	// Delete expired sub!
					}

					result.NsAuthority = rrNsAuth;
				}
				
				DnsRecord rrCachedTar = null;
				if (this.ResolvedTarget != null)
				{
					rrCachedTar = this.ResolvedTarget.DeepCopy();
				}

				// Copying the array means later changes to the clone's name part do not affect the
				// original.
				byte[] byteTmpHostName2Resolve = new byte[m_arrHostName2Resolve.Length];
				System.Array.Copy(m_arrHostName2Resolve, 0, byteTmpHostName2Resolve, 0, byteTmpHostName2Resolve.Length);
				result.m_arrHostName2Resolve = byteTmpHostName2Resolve;

				result.IsCname = this.IsCname;
				result.ResolvedTarget = rrCachedTar;
				result.INIT_TIMESTAMP = this.INIT_TIMESTAMP;
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				result = null;
			}

			return result;
		}


		/// <summary>
		/// Full subtree copy: a shallow clone, then Children.DeepCopy with the clone as the new
		/// parent, passing on the expired-node flag. The copied root's Parent stays null.
		/// </summary>
		public DnsNode CloneTree(DnsTree objParentDnsTree, bool bDeleteExpiredDnsNodes)
		{
			DnsNode result = null;

			try
			{
				// Deep copy of dnsNode
				result = CloneShallow(objParentDnsTree);		// new dnsNode object
				// If CloneShallow returned null, reading result.Children throws. The catch logs
				// it, and the whole copy returns null.
				result.Children = Children.DeepCopy(objParentDnsTree, result, bDeleteExpiredDnsNodes);
				result.INIT_TIMESTAMP = this.INIT_TIMESTAMP;
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				result = null;
			}

			return result;
		}


		/// <summary>
		/// Same as the overload above, except the copied root is attached to objParentNode.
		/// </summary>
		public DnsNode CloneTree(DnsTree objParentDnsTree, DnsNode objParentNode, bool bDeleteExpiredDnsNodes)
		{
			// Deep copy of DnsNode
			DnsNode result = null;

			try
			{
				result = CloneShallow(objParentDnsTree);
				result.Parent = objParentNode;
				result.Children = Children.DeepCopy(objParentDnsTree, result, bDeleteExpiredDnsNodes);
				result.INIT_TIMESTAMP = this.INIT_TIMESTAMP;
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				result = null;
			}

			return result;
		}


		/// <summary>
		/// Writes one line per node through TraceFileWriter.traceline, indented by Depth tabs.
		/// Expired nodes show their records' TTLs between markers. Names are printed with
		/// LabelsToString. Any exception drops the line silently.
		/// </summary>
		public void TraceDump(string traceFile)
		{
			// Prints DnsNode as string
			try
			{
				StringBuilder sbNodeInfo = new StringBuilder();

				// Tabs for different dnsNode indexing
				for (int i = 0; i < this.Depth; i++)
				{
					sbNodeInfo.Append("\t");
				}

				if (this.Expired)	// expired true or false!
				{
					sbNodeInfo.Append("****EXPIRED*****   ");

					if (this.NsAuthority != null)
					{
						sbNodeInfo.Append(this.NsAuthority.m_nTTL.ToString());
					}
					
					if (this.ResolvedTarget != null)
					{
						sbNodeInfo.Append(this.ResolvedTarget.m_nTTL.ToString());
					}

					sbNodeInfo.Append("   ****EXPIRED***** ");
				}

				sbNodeInfo.Append("DEEP COPY ");
				if (this.m_objHostName2Resolve != null)
				{
					byte[] m_byteTarget2Resoveln = this.m_objHostName2Resolve.GetByteStream();

					if (m_byteTarget2Resoveln != null)
					{
						sbNodeInfo.Append("\tTARGET 2 RESOLVE: " + this.LabelsToString(m_byteTarget2Resoveln));
					}
				}

				if (this.m_arrHostName2Resolve != null)
				{
					sbNodeInfo.Append("\tHOSTNAME: " + this.LabelsToString(this.m_arrHostName2Resolve));
				}

				if (this.NsAuthority != null)
				{
					sbNodeInfo.Append("\tNS AUTH: " + this.NsAuthority.ToTraceString());
					if (this.NsAuthority.m_objAddress != null)
					{
						sbNodeInfo.Append("\tNS IP ADDR: " + this.NsAuthority.m_objAddress.ToTraceString());
					}
				}
				else
				{
					// If there is no authority, the active server from NameServerList is printed.
					// A null from GetNameserver makes ToString throw, and the catch skips the
					// whole line.
					sbNodeInfo.Append("\tNAMESERVER: " + this.GetNameserver().ToString());
				}

				if (this.ResolvedTarget != null)
				{
					sbNodeInfo.Append("\tRESOLVED TARGET: " + this.ResolvedTarget.ToTraceString());
					if (this.ResolvedTarget.m_objAddress != null)
					{
						sbNodeInfo.Append("\tNS IP ADDR: " + this.ResolvedTarget.m_objAddress.ToTraceString());
					}
				}

				TraceFileWriter.traceline(sbNodeInfo.ToString(), traceFile);
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Creates the next-level node, sharing this node's tree and pending node, and picks one of
		/// three branches for its name part and cache search. In every branch, the new name part is
		/// compared by length with this node's part. Equal length means no new level: this node
		/// takes the cached data and is returned. Otherwise, the child takes the cached data and is
		/// added under its key.
		/// </summary>
		private DnsNode CreateChildNode(DnsName objHostName2Resolve, DnsRecord objRR)
		{
			// Traverse tree to check if new DnsNode
			DnsNode result = null;

			// Stays 0 when this node has no name part yet, so any non-empty new part counts as a
			// new level.
			int intOld2ResolveLength = 0;

			if (this.m_arrHostName2Resolve != null)
			{
				intOld2ResolveLength = this.m_arrHostName2Resolve.Length;
			}

			result = new DnsNode(this.Tree, this, this.m_objPendingNode);

			// Set Node Index
			result.Depth = this.Depth + 1;

			// Set pending dnsNode
			result.m_objPendingNode = this.m_objPendingNode;

			// Branch 1 applies from Depth 2 when FindRdataSuffix on the current authority reports
			// a non-negative position for this node's name part. The child uses index 0, and the
			// cache is searched by remaining labels instead of by depth.
			if ((this.Depth > 1) && (this.NsAuthority.FindRdataSuffix(this.m_arrHostName2Resolve) >= 0))
			{
				byte [] arr2Compare = result.SetHostName2Resolve(objHostName2Resolve, this.m_nTargetType2Resolve, this.NsAuthority, 0);
				DnsNode cachedNode = this.Tree.m_objCacheRoot.FindNode(objHostName2Resolve);

				// Equal length means the child would have the same key as this node, so this node
				// is reused rather than adding a duplicate level.
				if (intOld2ResolveLength == arr2Compare.Length)
				{
					if (cachedNode != null)
					{
						this.CopyFrom(cachedNode);
					}
					result = this;
				}
				else
				{
					if (cachedNode != null)
					{
						result.CopyFrom(cachedNode);
					}
					this.Children.Add(arr2Compare, result);
				}
			}
			else if ((this.m_objPendingNode != null) && (this.m_objPendingNode.m_nCurrentPendingId == this.PENDING_4AuthLookup))
			{
				// As a extension to the standard dns protocol
				// DnsNode should be created, even if dnsNode authority is present.
				byte [] arr2Compare = result.SetHostName2Resolve(objHostName2Resolve, this.m_nTargetType2Resolve, this.NsAuthority, 0);
				DnsNode cachedNode = this.Tree.m_objCacheRoot.FindNode(objHostName2Resolve);

				if (intOld2ResolveLength == arr2Compare.Length)
				{
					if (cachedNode != null)
					{
						this.CopyFrom(cachedNode);
					}
					result = this;
				}
				else
				{
					if (cachedNode != null)
					{
						result.CopyFrom(cachedNode);
					}
					this.Children.Add(arr2Compare, result);
				}
			}
			else
			{
				// Branch 3 derives the child's name part from its own depth. The cache match must
				// sit at that same depth.
				byte [] arr2Compare = result.SetHostName2Resolve(objHostName2Resolve, this.m_nTargetType2Resolve, this.NsAuthority);
				DnsNode cachedNode = this.Tree.m_objCacheRoot.FindNode(objHostName2Resolve, result.Depth);

				if (intOld2ResolveLength == arr2Compare.Length)
				{
					if (cachedNode != null)
					{
						this.CopyFrom(cachedNode);
					}
					result = this;
				}
				else
				{
					if (cachedNode != null)
					{
						result.CopyFrom(cachedNode);
					}
					this.Children.Add(arr2Compare, result);
				}
			}

			return result;
		}


		/// <summary>
		/// Sets the authority, full name and target type, then stores and returns the name part at
		/// nodeIndex. Callers use the returned array as the Children key, and it can be null when
		/// the derived index is negative.
		/// </summary>
		public byte[] SetHostName2Resolve(DnsName objHostName2Resolve, ushort nTargetType2Resolve, DnsRecord objRRNsAuthority, int nodeIndex)
		{
			// Sets HostName2Resolve
			this.NsAuthority = objRRNsAuthority;
			this.m_objHostName2Resolve = objHostName2Resolve;
			this.m_nTargetType2Resolve = nTargetType2Resolve;
			this.m_arrHostName2Resolve = this.GetHostName2Resolve(objHostName2Resolve, nodeIndex);

			return this.m_arrHostName2Resolve;
		}


		/// <summary>
		/// Sets the authority, then lets the two-argument overload derive the index from Depth.
		/// </summary>
		public byte[] SetHostName2Resolve(DnsName objHostName2Resolve, ushort nTargetType2Resolve, DnsRecord objRRNsAuthority)
		{
			// Sets HostName2Resolve
			this.NsAuthority = objRRNsAuthority;

			return this.SetHostName2Resolve(objHostName2Resolve, nTargetType2Resolve);
		}


		/// <summary>
		/// A negative NodeIndex is replaced by Count - Depth * 2, and any Depth above 2 forces
		/// index 0. A negative index returns null. Example: Count 6 at Depth 1 gives
		/// GetByteStream(4); Count 2 at Depth 2 gives -2 and null; Depth 3 always gives
		/// GetByteStream(0).
		/// </summary>
		public byte[] GetHostName2Resolve(DnsName objHostName2Resolve, int NodeIndex)
		{
			byte [] _byteRet = null;

			int _byteNodeIndex = this.Depth * 2;
			if (NodeIndex < 0)
			{
				NodeIndex = objHostName2Resolve.Count - _byteNodeIndex;
			}

			if (this.Depth > 2)
			{
				NodeIndex = 0;
			}

			if (NodeIndex >= 0)
			{
				_byteRet = objHostName2Resolve.GetByteStream(NodeIndex);
			}

			return _byteRet;
		}


		/// <summary>
		/// Uses the same math as GetHostName2Resolve but returns the index itself, which can be
		/// negative. Example: Count 4 at Depth 2 gives 0, so FindNode matches; Count 3 at Depth 2
		/// gives -1, which neither matches nor lets CopyPath go deeper.
		/// </summary>
		public int CountRemainingLabels(DnsName objHostName2Resolve)
		{
			// Compares researched host with nodeIndex of tree
			int intIndex = 0;

			int _byteNodeIndex = this.Depth * 2;

			intIndex = objHostName2Resolve.Count - _byteNodeIndex;

			if (this.Depth > 2)
			{
				// EXTENTION - Recursive - Send whole subdomain question out.
				//   or ever traversing to the non existing 3. and 4.
				//   levels.
				intIndex = 0;
			}

			return intIndex;
		}


		/// <summary>
		/// Derives the name part from this node's Depth. The authority is left as it is.
		/// </summary>
		public byte[] SetHostName2Resolve(DnsName objHostName2Resolve, ushort nTargetType2Resolve)
		{
			// Sets HostName2Resolve
			this.m_objHostName2Resolve = objHostName2Resolve;
			this.m_nTargetType2Resolve = nTargetType2Resolve;
			this.m_arrHostName2Resolve = this.GetHostName2Resolve(objHostName2Resolve, -1);

			return this.m_arrHostName2Resolve;
		}

		
		public byte[] GetHostName2Resolve()
		{
			// Gets HostName2Resolve
			return this.m_arrHostName2Resolve;
		}


		/// <summary>
		/// Returns true when another nameserver can be tried. With no authority, it reports a
		/// failed active server to NameServerList. Otherwise, it moves to the next record in the
		/// chain. At the end of the chain, it rewinds to m_objHead if set, then jumps to
		/// m_objRestart if set. Returns false only when the chain is exhausted and there is no
		/// restart record.
		/// </summary>
		public bool AdvanceNameserver()
		{
			// Determines next NS authority
			bool m_bContinue = false;

			if (this.NsAuthority == null)
			{
				NameServerList.SYNC_FAILED_ACTIVENS();
				m_bContinue = true;
			}
			else if (this.NsAuthority.m_objNext != null)
			{
				this.NsAuthority = this.NsAuthority.m_objNext;
				m_bContinue = true;
			}
			else
			{
				if (this.NsAuthority.m_objHead != null)
				{
					this.NsAuthority = this.NsAuthority.m_objHead;
				}

				if (this.NsAuthority.m_objRestart != null)
				{
					this.NsAuthority = this.NsAuthority.m_objRestart;
					m_bContinue = true;
				}
			}

			return m_bContinue;
		}


		/// <summary>
		/// True when there is no authority, so NameServerList supplies the server, or when the
		/// authority already has an address record attached.
		/// </summary>
		public bool HasIpAddress()
		{
			// Checks if next NS authority is present
			bool m_bAllAuthPresent = false;

			if (this.NsAuthority == null || this.NsAuthority.m_objAddress != null)
			{
				m_bAllAuthPresent = true;
			}

			return m_bAllAuthPresent;
		}


		/// <summary>
		/// Picks the server address to query. The active server is used without an authority or
		/// when no address is known. An A authority uses its own rdata, and an authority with an
		/// attached address uses that address's rdata, taking the first four bytes as the IPv4
		/// value. Rdata shorter than four bytes makes BitConverter throw; the error is logged and
		/// null returned.
		/// </summary>
		public IPAddress GetNameserver()
		{
			// Gets NS Authority as IPAddress
			IPAddress m_IPRef = null;

			try
			{
				if (this.NsAuthority == null)
				{
					m_IPRef = NameServerList.SYNC_GET_ACTIVENS();
				}
				else if (this.NsAuthority.m_nType == this.m_nDnsTypeA)
				{
					m_IPRef = new IPAddress(System.BitConverter.ToUInt32(this.NsAuthority.m_btsRdata, 0));
				}
				else if (this.NsAuthority.m_objAddress != null)
				{
					m_IPRef = new IPAddress(System.BitConverter.ToUInt32(this.NsAuthority.m_objAddress.m_btsRdata, 0));
				}
				else
				{
					m_IPRef = NameServerList.SYNC_GET_ACTIVENS();
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
				m_IPRef = null;
			}



			return m_IPRef;
		}


		/// <summary>
		/// Finds or builds the node where a new lookup starts. A candidate child is built one level
		/// down. If its name part has the same length as this node's, the lookup attaches here. If
		/// a child already has that key, the walk continues inside that child. Otherwise, the
		/// candidate gets this node's authority and is added. From Depth 3 on, both parts use the
		/// full name, so the walk stops there.
		/// </summary>
		public DnsNode QueueLookup(DnsName objHostName2Resolve, ushort nTargetType2Resolve, DnsNode objPendingNode)
		{
			// Traverse tree to check if new DnsNode
			DnsNode result = null;

			DnsNode newNode = new DnsNode(this.Tree, this);

			// Set Node Index
			newNode.Depth = this.Depth + 1;

			byte [] arr2Compare = newNode.SetHostName2Resolve(objHostName2Resolve, nTargetType2Resolve);

			int intOld2ResolveLength = 0;
			if (this.m_arrHostName2Resolve != null)
			{
				intOld2ResolveLength = this.m_arrHostName2Resolve.Length;
			}

			if (intOld2ResolveLength == arr2Compare.Length)
			{
				// Add new node as pending NS of type A administratively invalid
				result = this.QueueLookup(objHostName2Resolve, objPendingNode, this.NsAuthority);
			}
			else if (this.Children.Contains(arr2Compare))
			{
				DnsNode existingNode = (DnsNode)this.Children.Get(arr2Compare);
				result = existingNode.QueueLookup(objHostName2Resolve, nTargetType2Resolve, objPendingNode);
			}
			else
			{
				result = newNode.QueueLookup(objHostName2Resolve, objPendingNode, this.NsAuthority);

				this.Children.Add(arr2Compare, result);
			}

			return result;
		}


		/// <summary>
		/// Connects this node to the waiting node and authority, then copies records from a cache
		/// node at the same depth when one exists.
		/// </summary>
		public DnsNode QueueLookup(DnsName objHostName2Resolve, DnsNode objPendingNode, DnsRecord objRRNsAuthority)
		{
			// Traverse tree to check if new DnsNode
			this.m_objPendingNode = objPendingNode;
			this.NsAuthority = objRRNsAuthority;

			DnsNode objResolvedNode = this.Tree.m_objCacheRoot.FindNode(objHostName2Resolve, this.Depth);

			if (objResolvedNode != null)
			{
				this.CopyFrom(objResolvedNode);
			}

			return this;
		}


		/// <summary>
		/// For each record in this node's authority chain that has no address, this scans the given
		/// chain for an address record whose BelongsToHost matches the authority's data. It then
		/// appends the given chain to the tail of the authority chain. Nothing is appended when
		/// NsAuthority is null.
		/// </summary>
		public void AttachAuthorities(DnsRecord objDnsAuthRR)
		{
			// Set Authority as found
			// AdditionalSection should be part of DnsAnswer.
			try
			{
				if (objDnsAuthRR != null)
				{
					DnsRecord objAuthRRTemp = this.NsAuthority;
					DnsRecord objAuthRRPrev = null;
					while ((objAuthRRTemp != null))
					{
						if (objAuthRRTemp.m_objAddress == null)	// arrDnsIPAddress
						{
							byte [] byteHostName = objAuthRRTemp.GetDataStream();

							DnsRecord objAddSectionTemp = objDnsAuthRR;
							while ((objAddSectionTemp != null))
							{
								if (objAddSectionTemp.m_objAddress != null)
								{
									if (objAddSectionTemp.BelongsToHost(byteHostName))
									{
										// The scan continues after a match, so the last matching
										// record in the given chain is the one kept.
										objAuthRRTemp.m_objAddress = objAddSectionTemp.m_objAddress;
									}
								}
								objAddSectionTemp = objAddSectionTemp.m_objNext;
							}
						}

						if (objAuthRRTemp.m_objNext == null)
						{
							objAuthRRPrev = objAuthRRTemp;
						}

						objAuthRRTemp = objAuthRRTemp.m_objNext;
					}

					if (objAuthRRPrev != null)
					{
						// Links the given records into this chain without copying, so both chains
						// share them from here on.
						objAuthRRPrev.m_objNext = objDnsAuthRR;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LOG_Exception(ex, this);
			}
		}


		/// <summary>
		/// Works the opposite way to AttachAuthorities. Addresses already known on this node's
		/// authority records are copied onto records in the given chain whose names match through
		/// RdataNameEquals. The given chain is changed in place.
		/// </summary>
		public void AttachAuthoritiesReverse(DnsRecord objAuthorityRR)
		{
			// Checks objAuthorityRR for any Addtion section missing
			// Additional section should actually be part of DNSAnswer..
			DnsRecord objAuthRRTemp = this.NsAuthority;
			while ((objAuthRRTemp != null))
			{
				if (objAuthRRTemp.m_objAddress != null)
				{
					DnsRecord objResourceTemp = objAuthorityRR;
					while ((objResourceTemp != null))
					{
						if (objResourceTemp.m_objAddress == null)
						{
							byte [] byteHostName = objResourceTemp.GetDataStream();

							if (objAuthRRTemp.RdataNameEquals(byteHostName))
							{
								objResourceTemp.m_objAddress = objAuthRRTemp.m_objAddress;
							}
						}

						objResourceTemp = objResourceTemp.m_objNext;
					}
				}
				objAuthRRTemp = objAuthRRTemp.m_objNext;
			}
		}


		/// <summary>
		/// Called on the waiting node by NextAuthority. If a target exists and has a next record of
		/// the wanted type, the node becomes resolved and is returned. A next record of another
		/// type starts a new root lookup for this node's own name. A target with no next record
		/// gives null. Without a target, the next authority record is chosen, and a new root A
		/// lookup is started when that record has no address.
		/// </summary>
		public DnsNode NextTarget()
		{
			// Sets next NS or Target
			// Determines next NS authority
			DnsNode result = null;

			if (this.ResolvedTarget != null)
			{
				// Target RR
				if (this.ResolvedTarget.m_objNext != null)
				{
					DnsRecord rrTarGetRef = this.ResolvedTarget.m_objNext;

					if (rrTarGetRef.m_nType == this.m_nTargetType2Resolve)
					{
						this.Resolved = true;
						result = this;
						this.ResolvedTarget = rrTarGetRef;
					}
					else
					{
						// cname, domain change! search for...
						this.ResolvedTarget = rrTarGetRef;
						result = this.Tree.LookupFromRoot(this.m_objHostName2Resolve, this.m_nTargetType2Resolve, null);
					}
				}
			}
			else if ((this.NsAuthority != null) && (this.NsAuthority.m_objNext != null))
			{
				// NS Authority RR
				DnsRecord _rrAuthRef = this.NsAuthority.m_objNext;
					
				if (_rrAuthRef.m_nType == this.m_nDnsTypeA)
				{
					this.NsAuthority = _rrAuthRef;
					result = this.AddChildFor(_rrAuthRef);
				}
				else if (_rrAuthRef.m_objAddress != null)
				{
					this.NsAuthority = _rrAuthRef;
					result = this.AddChildFor(_rrAuthRef);
				}
				else
				{
					this.NsAuthority = _rrAuthRef;
					this.m_nCurrentPendingId = this.PENDING_4AuthLookup;
					result = this.Tree.LookupFromRoot(_rrAuthRef.m_objRdataName, this.m_nDnsTypeA, this);
				}
			}

			return result;
		}


		/// <summary>
		/// Called on the waiting node when a lookup it started has finished; objResolvedNode is the
		/// finished node. A resolved node that has its own waiting node passes the call up the
		/// chain. A record of the finished node's wanted type becomes the address of this node's
		/// current authority, and the lookup goes on from here. Any other type starts a root lookup
		/// for that record's name, with this node still waiting.
		/// </summary>
		public DnsNode ResolveViaPending(DnsRecord objTargetRR, DnsRecord objDnsAuthRR, DnsNode objResolvedNode)
		{
			// Gets NS or Target
			// Determines next NS authority
			DnsNode result = null;

			if ((this.m_objPendingNode != null) && (this.Resolved == true))
			{
				result = this.m_objPendingNode.ResolveViaPending(objTargetRR, objDnsAuthRR, objResolvedNode);
			}
			else if (objTargetRR.m_nType == objResolvedNode.m_nTargetType2Resolve)
			{
				// Set Authority as found
				this.NsAuthority.m_objAddress = objTargetRR;
				this.AttachAuthorities(objDnsAuthRR);
					
				byte [] arr2Compare = this.m_objHostName2Resolve.GetByteStream();

				// If this node's name part is as long as the full name, this node already covers
				// the name and is returned. Otherwise, the next level is created under the
				// authority that now has an address.
				if (this.m_arrHostName2Resolve.Length == arr2Compare.Length)
				{
					result = this;
				}
				else
				{
					result = this.CreateChildNode(this.m_objHostName2Resolve, objTargetRR);
				}
			}
			else
			{
				result = this.Tree.LookupFromRoot(objTargetRR.m_objRdataName, objResolvedNode.m_nTargetType2Resolve, this);
			}

			return result;
		}


		/// <summary>
		/// Returns null without an authority, and this node when the authority already has an
		/// address. Otherwise, it marks this node as waiting and starts a root A lookup for the
		/// authority's name.
		/// </summary>
		public DnsNode ResolveAuthorityIp()
		{
			// Determines next NS authority
			DnsNode result = null;

			if (this.NsAuthority != null)
			{
				if (this.NsAuthority.m_objAddress == null)
				{
					this.m_nCurrentPendingId = this.PENDING_4AuthLookup;
					result = this.Tree.LookupFromRoot(this.NsAuthority.m_objRdataName, this.m_nDnsTypeA, this);
				}
				else
				{
					// DONE !!
					result = this;
				}
			}

			return result;
		}


		/// <summary>
		/// Advances a node that may already hold data, for example from the cache. A target of the
		/// wanted type resolves the node, or is handed to the waiting node. A CNAME or other target
		/// is first followed to a matching A record in its chain, then handed on, or looked up
		/// again from root. Without a target, the authority is used, or an address is looked up for
		/// it.
		/// </summary>
		public DnsNode ResolveTarget()
		{
			// Determines next NS authority
			DnsNode result = null;

			if (this.IsTargetResolved())	// check target resolved
			{
				if (this.ResolvedTarget.m_nType == this.m_nTargetType2Resolve)
				{
					if (this.m_objPendingNode != null)
					{
						this.Resolved = true;
						result = this.m_objPendingNode.ResolveViaPending(this.ResolvedTarget, this.NsAuthority, this);
					}
					else
					{
						this.Resolved = true;
						result = this;
					}
				}
				else
				{
					// Target found, not of right type. Try Canonical Name, if avail'
					if (this.ResolvedTarget.m_nType == this.m_nDnsTypeCNAME)
					{
						this.IsCname = true;
					}

					DnsRecord _rrCanRef = this.FindCname(this.ResolvedTarget);
					if (_rrCanRef != null)
					{
						this.ResolvedTarget = _rrCanRef;
						if (this.m_objPendingNode != null)
						{
							this.Resolved = true;
							result = this.m_objPendingNode.ResolveViaPending(this.ResolvedTarget, this.NsAuthority, this);
						}
						else
						{
							this.Resolved = true;
							result = this;
						}
					}
					else
					{
						if (this.m_objPendingNode != null)
						{
							this.Resolved = true;
							result = this.m_objPendingNode.ResolveViaPending(this.ResolvedTarget, this.NsAuthority, this);
						}
						else
						{
							// With no waiting node, the target's name is looked up from root. If
							// the returned node already holds a target of the wanted type, for
							// example copied from the cache, it is marked resolved and as a CNAME
							// result.
							result = this.Tree.LookupFromRoot(this.ResolvedTarget.m_objRdataName, this.m_nTargetType2Resolve, null);
							if ((result.ResolvedTarget != null) && (result.ResolvedTarget.m_nType == this.m_nTargetType2Resolve))
							{
								result.Resolved = true;
								result.IsCname = true;
							}
						}
					}
				}
			}
			else if (this.NsAuthority != null)
			{
				if (this.NsAuthority.m_nType == this.m_nDnsTypeA)
				{
					result = this.AddChildFor(this.NsAuthority);
				}
				else if (this.NsAuthority.m_objAddress != null)
				{
					result = this.AddChildFor(this.NsAuthority);
				}
				else
				{
					// Before starting a root A lookup, this looks for a later authority in the
					// chain that already has an address.
					DnsRecord _rrRef = this.FindAuthorityWithIp(this.NsAuthority);
					if (_rrRef == null)
					{
						this.m_nCurrentPendingId = this.PENDING_4AuthLookup;
						result = this.Tree.LookupFromRoot(this.NsAuthority.m_objRdataName, this.m_nDnsTypeA, this);
					}
					else
					{
						this.NsAuthority = _rrRef;
						result = this.AddChildFor(this.NsAuthority);
					}
				}
			}

			return result;
		}


		/// <summary>
		/// Moves on after the current server has failed. A node with a waiting node hands the step
		/// to that node's NextTarget. Otherwise, it works like NextTarget, except that a next
		/// target record of another type marks this node resolved and looks up that record's own
		/// name, not this node's name.
		/// </summary>
		public DnsNode NextAuthority()
		{
			// Determines next NS authority
			DnsNode result = null;

			if (this.m_objPendingNode != null)
			{
				result = this.m_objPendingNode.NextTarget();
			}
			else if (this.ResolvedTarget != null)
			{
				// Target RR
				if (this.ResolvedTarget.m_objNext != null)
				{
					DnsRecord rrTarGetRef = this.ResolvedTarget.m_objNext;

					if (rrTarGetRef.m_nType == this.m_nTargetType2Resolve)
					{
						this.Resolved = true;
						result = this;
						this.ResolvedTarget = rrTarGetRef;
					}
					else
					{
						this.ResolvedTarget = rrTarGetRef;
						this.Resolved = true;
						result = this.Tree.LookupFromRoot(rrTarGetRef.m_objRdataName, this.m_nTargetType2Resolve, null);
					}
				}
			}
			else if ((this.NsAuthority != null) && (this.NsAuthority.m_objNext != null))
			{
				// NS Authority RR
				DnsRecord _rrAuthRef = this.NsAuthority.m_objNext;
					
				if (_rrAuthRef.m_nType == this.m_nDnsTypeA)
				{
					this.NsAuthority = _rrAuthRef;
					result = this.AddChildFor(_rrAuthRef);
				}
				else if (_rrAuthRef.m_objAddress != null)
				{
					this.NsAuthority = _rrAuthRef;
					result = this.AddChildFor(_rrAuthRef);
				}
				else
				{
					this.NsAuthority = _rrAuthRef;
					this.m_nCurrentPendingId = this.PENDING_4AuthLookup;
					result = this.Tree.LookupFromRoot(_rrAuthRef.m_objRdataName, this.m_nDnsTypeA, this);
				}
			}

			return result;
		}


		/// <summary>
		/// Applies a response to this node, trying the cases in a fixed order: an answer for the
		/// name part, a referral, an SOA, then the authority section. An answer of the wanted type
		/// resolves the node, or goes to the waiting node together with the referral records. A
		/// referral picks a server with an address, or starts a root A lookup for the server's
		/// name.
		/// </summary>
		public DnsNode ApplyMessage(DnsMessage objCurrentDnsMessage)
		{
			// Determines next NS authority or new dnsTtreeNode
			DnsNode result = null;
			DnsRecord rrResourceRef = null;

			// The assignment in the condition keeps the found record for the branch below. Each
			// later else-if reuses the same variable in the same way.
			if ((rrResourceRef = objCurrentDnsMessage.FindAnswer(this.m_arrHostName2Resolve)) != null)	// Target RR..
			{
				if (rrResourceRef.m_nType == this.m_nTargetType2Resolve)
				{
					if (this.m_objPendingNode != null)
					{
						// Pending
						this.Resolved = true;

						// Set
						this.ResolvedTarget = rrResourceRef;
						DnsRecord _rrAuthRef = objCurrentDnsMessage.FindReferral(this.m_arrHostName2Resolve);
			
						// Call Pending
						result = this.m_objPendingNode.ResolveViaPending(rrResourceRef, _rrAuthRef, this);
					}
					else
					{
						// Done
						this.Resolved = true;
						result = this;
						this.ResolvedTarget = rrResourceRef;
					}
				}
				else
				{
					// Target found, not of right type. Try Canonical Name, if avail'

					if (rrResourceRef.m_nType == this.m_nDnsTypeCNAME)
					{
						this.IsCname = true;
					}

					DnsRecord _rrCanRef = null;
					if ((_rrCanRef = objCurrentDnsMessage.FollowCanonical(rrResourceRef)) != null)
					{
						rrResourceRef = _rrCanRef;
						if (this.m_objPendingNode != null)
						{
							// Pending
							this.Resolved = true;

							// Set
							this.ResolvedTarget = rrResourceRef;
							DnsRecord _rrAuthRef = objCurrentDnsMessage.FindReferral(this.m_arrHostName2Resolve);
			
							// Call Pending
							result = this.m_objPendingNode.ResolveViaPending(rrResourceRef, _rrAuthRef, this);
						}
						else
						{
							// Done
							this.Resolved = true;
							result = this;
							this.ResolvedTarget = rrResourceRef;
						}
					}
					// Doesn't match and no canonical name resources..
					// Check if pending..
					else if (this.m_objPendingNode != null)
					{
						// Pending
						this.Resolved = true;

						// Set
						this.ResolvedTarget = rrResourceRef;
						DnsRecord _rrAuthRef = objCurrentDnsMessage.FindReferral(this.m_arrHostName2Resolve);
			
						// Call Pending
						result = this.m_objPendingNode.ResolveViaPending(rrResourceRef, _rrAuthRef, this);
					}
					else
					{
						this.ResolvedTarget = rrResourceRef;
						result = this.Tree.LookupFromRoot(rrResourceRef.m_objRdataName, this.m_nTargetType2Resolve, null);
					}
				}
			}
			else if ((rrResourceRef = objCurrentDnsMessage.FindReferral(this.m_arrHostName2Resolve)) != null)	// auth response
			{			
				if (rrResourceRef.m_nType == this.m_nDnsTypeA)	// RDLength 4-bytes IP! - A record -IPv4 info 4byte address
				{
					this.NsAuthority = rrResourceRef;
					result = this.AddChildFor(rrResourceRef);
				}
				else if (rrResourceRef.m_objAddress != null)	// NS CASHED A
				{
					this.NsAuthority = rrResourceRef;
					result = this.AddChildFor(rrResourceRef);
				}
				else
				{
					// If the referral record has no address, the response is searched for any
					// authority record that does have one, before a separate lookup is started.
					DnsRecord _rrRef = objCurrentDnsMessage.FindAuthorityWithAddress();
					if (_rrRef == null)
					{
						// traverse partial namedomain, if referencing other - continue..
						this.NsAuthority = rrResourceRef;
						this.m_nCurrentPendingId = this.PENDING_4AuthLookup;
						result = this.Tree.LookupFromRoot(rrResourceRef.m_objRdataName, this.m_nDnsTypeA, this);
					}
					else
					{
						this.NsAuthority = _rrRef;
						result = this.AddChildFor(this.NsAuthority);
					}
				}
			}
			else if ((rrResourceRef = objCurrentDnsMessage.FindSoa(this.m_arrHostName2Resolve)) != null)
			{
				// Not found, requires an additional dns auth info
				result = this.AddChildFor(this.NsAuthority);
			}
			else if ((rrResourceRef = objCurrentDnsMessage.FindAuthority(this.m_arrHostName2Resolve)) == null)	// authority RR
			{
				// With no authority record for this name, the next record in the current authority
				// chain is tried. The response's authority list is replaced by a new list holding
				// only that record, and the response is applied again. The result is null once the
				// chain has no next record.
				if (this.NsAuthority.m_objNext != null)
				{
					objCurrentDnsMessage.m_objAuthorityList = new ObjectDictionary();
					objCurrentDnsMessage.m_objAuthorityList.Add(this.NsAuthority.m_objNext);

					this.NsAuthority = this.NsAuthority.m_objNext;
					result = this.ApplyMessage(objCurrentDnsMessage);
				}
			}
			else
			{
				// Set NS Authority
				this.NsAuthority = rrResourceRef;
				result = this.AddChildFor(this.NsAuthority);
			}

			return result;
		}


		/// <summary>
		/// Byte-by-byte equality with this node's name part. Different lengths are unequal. A null
		/// on either side throws when Length is read.
		/// </summary>
		private bool EqualsHostName(byte[] arr2Compare)
		{
			// Compares actually byte arrays, check if equal
			bool m_bByteEq = false;

			if (arr2Compare.Length == this.m_arrHostName2Resolve.Length)
			{
				m_bByteEq = true;

				for (int i = 0; (i < arr2Compare.Length && m_bByteEq != false); i++)
				{
					if (arr2Compare[i] != this.m_arrHostName2Resolve[i])
					{
						m_bByteEq = false;
					}
				}
			}

			return m_bByteEq;
		}


		/// <summary>
		/// The same byte-by-byte equality as EqualsHostName, applied to two given arrays.
		/// </summary>
		private bool ByteArraysEqual(byte[] arr1, byte[] arr2)
		{
			// Compares actually byte arrays, check if equal
			bool m_bByteEq = false;

			if (arr1.Length == arr2.Length)
			{
				m_bByteEq = true;

				for (int i = 0; (i < arr1.Length && m_bByteEq != false); i++)
				{
					if (arr1[i] != arr2[i])
					{
						m_bByteEq = false;
					}
				}
			}

			return m_bByteEq;
		}


		/// <summary>
		/// Only records that carry a data name are followed. The result is the matching A record
		/// from FindCanonicalA, or null.
		/// </summary>
		public DnsRecord FindCname(DnsRecord objRRBase)
		{
			// Resolved for canonical name support, needs to analyzed
			//  objResourceRef should not be destroyed DNSMessage will need target research response data.
			DnsRecord result = null;

			bool _bSearchCanonical = objRRBase.HasRdataName();

			if (_bSearchCanonical)
			{
				result = this.FindCanonicalA(objRRBase);
			}

			return result;
		}


		/// <summary>
		/// Only a CNAME or NS record with following records is examined. It walks forward through
		/// m_objNext and returns the first A record for which IsAddressOf matches the starting
		/// record's data name; the starting record itself is not a candidate. Example: for the
		/// chain CNAME, A (other name), A (matching), the third record is returned. No match
		/// returns null.
		/// </summary>
		private DnsRecord FindCanonicalA(DnsRecord objRRBase)
		{
			// Resolved for canonical name support, needs to analyzed
			//  objResourceRef should not be destroyed DNSMessage will need target research response data.
			bool _bRetVal = false;
			DnsRecord _rrTempRef = objRRBase;

			if (_rrTempRef.m_objNext != null)
			{
				if ((objRRBase.m_nType == m_nDnsTypeCNAME) ||
					(objRRBase.m_nType == m_nDnsTypeNS))
				{
					byte [] arr2Compare = objRRBase.m_objRdataName.GetByteStream();

					while ((_rrTempRef.m_objNext != null) && (!_bRetVal))
					{
						// Next..
						_rrTempRef = _rrTempRef.m_objNext;

						if (_rrTempRef.m_nType == this.m_nDnsTypeA)	// Only interested if A record Sequence is 
						{
							if (_rrTempRef.IsAddressOf(arr2Compare))
							{
								_bRetVal = true;
								objRRBase = _rrTempRef;
							}
						}
					}
				}
			}

			if (!_bRetVal)
			{
				objRRBase = null;
			}
			
			return objRRBase;
		}


		/// <summary>
		/// True when there is a target and either IsCname is set, or its type differs from the
		/// wanted one, or its type matches and its owner equals the full name. A record of the same
		/// type for another owner does not count as resolved.
		/// </summary>
		private bool IsTargetResolved()
		{
			bool result = false;

			if (this.ResolvedTarget != null)
			{
				if (this.IsCname)
				{
					// dnsNode is not requested target type
					result = true;
				}
				else if (this.ResolvedTarget.m_nType == this.m_nTargetType2Resolve)
				{
					// dnsNodeRequested target type == requested target type
					//  should cmp byte arrays, if find mismatch, it means cached
					//  target is not resovled.. okay
					result = this.ResolvedTarget.OwnerEquals(this.m_objHostName2Resolve.GetByteStream());
				}
				else
				{
					// dnsNodeRequested target type != requested target type
					result = true;
				}
			}

			return result;
		}


		/// <summary>
		/// Returns the first record after the given one in the chain that has an address attached.
		/// The given record itself is not checked, and null is returned if no such record exists.
		/// </summary>
		private DnsRecord FindAuthorityWithIp(DnsRecord objRRBase)
		{
			// Determines next NS authority
			bool _bRetVal = false;
			DnsRecord _rrTempRef = objRRBase;

			while ((_rrTempRef.m_objNext != null) && (!_bRetVal))
			{
				// Next..
				if (_rrTempRef.m_objNext.m_objAddress != null)
				{
					_bRetVal = true;
					objRRBase = _rrTempRef.m_objNext;
				}
				else
				{
					_rrTempRef = _rrTempRef.m_objNext;
				}
			}

			if (!_bRetVal)
			{
				objRRBase = null;
			}

			return objRRBase;
		}


		/// <summary>
		/// Decodes the bytes as UTF-8; a null array gives an empty string.
		/// </summary>
		private string BytesToString(byte[] bytes)
		{
			string retVal = "";

			if (bytes != null)
			{
				retVal = System.Text.Encoding.UTF8.GetString(bytes);
			}

			return retVal;
		}


		/// <summary>
		/// Reads length-prefixed labels and joins them with dots. Example:
		/// {3,'a','b','c',2,'d','e'} gives "abc.de", and a trailing 0 byte adds a final dot. A
		/// length that runs past the array makes process_lable throw, and the text read so far is
		/// returned.
		/// </summary>
		private string LabelsToString(byte[] labels)
		{
			StringBuilder sbTemp = new StringBuilder();

			try
			{
				int i = 0, cnt = 0;
				while((i < (labels.Length)))
				{
					int labelLength = System.Convert.ToInt32(labels[i]);
					i++;

					if (cnt > 0)
					{
						sbTemp.Append(".");
					}

					sbTemp.Append(System.Text.Encoding.ASCII.GetString(this.process_lable(i, labels, i + labelLength)));

					i = i + labelLength;
					cnt++;
				}
			}
			catch (Exception)
			{
			}

			return sbTemp.ToString();
		}


		/// <summary>
		/// Copies data from start up to, but not including, end into a new array. end must be at
		/// least start and at most data.Length, or an exception is thrown.
		/// </summary>
		private byte[] process_lable(int start, byte[] data, int end)
		{
			byte[] label = new byte[end-start];

			uint uiPos = 0;
			for(int i = start; i < end; i++)
			{
				label[uiPos] = data[i];
				uiPos++;
			}

			return label;
		}
	}
}
