/*
 * Holds a rule table for event triggering: a State keeps an ordered list of Clauses, and each
 * Clause pairs IfExpressions with ThenActions. When the controller runs a State, each Clause in
 * turn evaluates its expressions through the controller, joins them with AND or OR, and runs its
 * actions if the result is true. The actions pick the next state index, and the first clause whose
 * condition holds ends the pass. Clauses point back to their owning State. Copy methods rebuild
 * the whole tree, so edited copies do not share clause or expression lists.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using LANLETRA.HDT.HDTLib;
using LANLETRA.HDT.Functions;

namespace LANLETRA.HDT.Features.EventsTrigger
{
	[Serializable]
	public class State
	{
		/// <summary>
		/// Order matters: Execute walks the clauses front to back and stops at the first true one,
		/// and StartRow reads element 0.
		/// </summary>
		private ArrayList m_clauseList = new ArrayList();

		public int ClauseCount{
			get{return m_clauseList.Count;}
		}

		/// <summary>
		/// Needs at least one clause, because indexing an empty list throws. The result is one less
		/// than the first clause's StartRow, so a clause starting at row 5 gives 4.
		/// </summary>
		public int StartRow{
			get{
				Clause ifThenClauseObj = (Clause)m_clauseList[0];
				return ifThenClauseObj.StartRow-1;
			}
		}

		/// <summary>
		/// Uses GetClause, which gives null for index -1, so an empty state reports row 0 instead
		/// of throwing.
		/// </summary>
		public int EndRow{
			get{
				int nRow = 0;
				Clause ifThenClauseObj = null;
				ifThenClauseObj = GetClause(ClauseCount-1);
				if (ifThenClauseObj != null)
				{
					nRow = ifThenClauseObj.EndRow;
				}
				return nRow;
			}
		}

		public ArrayList ClauseList{
			get{return m_clauseList;}
		}

		public State()
		{
		}

		/// <summary>
		/// The default clause comes with one IfExpression and one ThenAction.
		/// </summary>
		public State(bool bWithDefaultClause)
		{
			if (bWithDefaultClause)
			{
				AddClause(true);
			}
		}

		/// <summary>
		/// AddClause ignores null, so passing null builds an empty state.
		/// </summary>
		public State(Clause objClause)
		{
			AddClause(objClause);
		}

		/// <summary>
		/// Clause does not override Equals here, so this matches by reference and returns -1 when
		/// the clause is absent.
		/// </summary>
		public int GetIndexOf(Clause objClause)
		{
			return m_clauseList.IndexOf(objClause,0,m_clauseList.Count);
		}

		/// <summary>
		/// An out-of-range index gives null instead of an exception; the index-based Add wrappers
		/// below rely on this to do nothing.
		/// </summary>
		public Clause GetClause(int nIdx)
		{
			if (nIdx < 0 || nIdx >= ClauseCount)
				return null;
			return (Clause)m_clauseList[nIdx];
		}

		/// <summary>
		/// The new clause is built with this state as its owner, and the appended element is
		/// returned.
		/// </summary>
		public Clause AddClause(bool bWithDefaultIfThen)
		{
			m_clauseList.Add(new Clause(this,bWithDefaultIfThen));
			return (Clause)m_clauseList[m_clauseList.Count-1];
		}

		/// <summary>
		/// Sets the back-reference so the clause reports this state as its owner.
		/// </summary>
		public void AddClause(Clause objClause)
		{
			if (objClause == null)
				return;
			objClause.StateObject = this;
			m_clauseList.Add(objClause);
		}

		/// <summary>
		/// The index is taken before removal, so the caller gets the old position. It is -1 when
		/// the clause is absent, and then Remove changes nothing.
		/// </summary>
		public int RemoveClause(Clause objClause)
		{
			int nIdx = m_clauseList.IndexOf(objClause,0,m_clauseList.Count);
			m_clauseList.Remove(objClause);
			return nIdx;
		}

		/// <summary>
		/// Inserts directly after objClauseBefore, or at the front when that is null. With [A,B]
		/// and A as the anchor, the index is 1, giving [A,X,B]. A null clause to insert, or an
		/// anchor not in the list, returns -1 and inserts nothing.
		/// </summary>
		public int InsertClause(Clause objClauseBefore,Clause objClauseInsert)
		{
			int nIdx = -1;
			if (objClauseInsert == null)
				nIdx = -1;
			else if (objClauseBefore == null)
				nIdx = 0;
			else
			{
				nIdx = m_clauseList.IndexOf(objClauseBefore,0,m_clauseList.Count);
				if (nIdx > -1)
					nIdx++;
			}
			if (nIdx > -1)
			{
				objClauseInsert.StateObject = this;
				m_clauseList.Insert(nIdx,objClauseInsert); 
			}
			return nIdx;
		}

		public IfExpression AddIfExpression(int nClauseIdx)
		{
			Clause objClause = GetClause(nClauseIdx);
			if (objClause != null)
				return objClause.AddIfExpression();
			return null;
		}

		public void AddIfExpression(int nClauseIdx,IfExpression objIfExprn)
		{
			Clause objClause = GetClause(nClauseIdx);
			if (objClause != null)
				objClause.AddIfExpression(objIfExprn);
		}

		public ThenAction AddThenAction(int nClauseIdx)
		{
			Clause objClause = GetClause(nClauseIdx);
			if (objClause != null)
				return objClause.AddThenAction();
			return null;
		}

		public void AddThenAction(int nClauseIdx,ThenAction objThenActn)
		{
			Clause objClause = GetClause(nClauseIdx);
			if (objClause != null)
				objClause.AddThenAction(objThenActn);
		}


		// Returns False if error
		public bool Execute(ETController Controller,ref int nNextState)
		{
			if (Controller == null) return false;
			bool blRes = false;
			// Seeded so that an empty clause list leaves nNextState unchanged.
			int nIdxNextState = nNextState;

			foreach (Clause clauseObj in m_clauseList)
			{
				nIdxNextState = nNextState;
				if (clauseObj != null)
				{
					if (clauseObj.Execute(Controller,ref nIdxNextState,ref blRes) == false)
					{
						return false;
					}
				}
				if (blRes)
				{
					break;
				}
			}
			nNextState = nIdxNextState;
			return true;
		}

		/// <summary>
		/// Clauses are deep-copied, and AddClause re-points each copy's StateObject at the new
		/// state.
		/// </summary>
		public State Copy()
		{
			State stObj = new State();
			foreach (Clause objClause in m_clauseList)
			{
				Clause clauseObjCopy = objClause.Copy();
				stObj.AddClause(clauseObjCopy);
			}
			return stObj;
		}
	}

    [Serializable]
    public class Clause
	{
		private int m_startRow;
		private int m_endRow;
		/// <summary>
		/// Only the exact string "AND" gives AND semantics; any other value, including null, makes
		/// Execute combine with OR.
		/// </summary>
		private string m_ifLogicOper = null;
		private State m_stateObj;

		public int StartRow{
			get{return m_startRow;}
			set{m_startRow = value;}
		}

		public int EndRow{
			get{return m_endRow;}
			set{m_endRow = value;}
		}
		public State StateObject{
			get{return m_stateObj;}
			set{m_stateObj = value;}
		}

		public string IfLogicOperator{
			get{return m_ifLogicOper;}
			set{m_ifLogicOper = value;}
		}

		/// <summary>
		/// Not serialized, so a deserialized clause has no subscribers and Execute skips the
		/// notifications.
		/// </summary>
		[NonSerialized]
		private UpdateResultHandler m_updateRes = null;
		/// <summary>
		/// The accessors are synchronized on the instance, so concurrent subscribe and unsubscribe
		/// calls do not race on the delegate field.
		/// </summary>
		public event UpdateResultHandler UpdateRes
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{m_updateRes += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{m_updateRes -= value;}
		}

		private ArrayList m_ifExprnsList = new ArrayList();
		private ArrayList m_thenActsList = new ArrayList();
		public int IfExpressionCount{
			get{return m_ifExprnsList.Count;}
		}
		public int ThenActionCount{
			get{return m_thenActsList.Count;}
		}

		public Clause()
		{
		}

		public Clause(State objState)
		{
			m_stateObj = objState;
		}

		public Clause(State objState,bool bWithDefaultIfThen)
		{
			m_stateObj = objState;
			if (bWithDefaultIfThen)
			{
				AddIfExpression();
				AddThenAction();
			}
		}

		/// <summary>
		/// No owner is set here; State.AddClause or InsertClause assigns it later.
		/// </summary>
		public Clause(bool bWithDefaultIfThen)
		{
			if (bWithDefaultIfThen)
			{
				AddIfExpression();
				AddThenAction();
			}
		}

		public IfExpression AddIfExpression()
		{
			m_ifExprnsList.Add(new IfExpression());
			return (IfExpression)m_ifExprnsList[m_ifExprnsList.Count-1];
		}

		public void AddIfExpression(IfExpression objIfExprn)
		{
			m_ifExprnsList.Add(objIfExprn);
		}

		/// <summary>
		/// Only the upper bound is checked, so a negative index throws from the indexer. Remove
		/// matches by value, so if one instance appears twice, the first occurrence is removed.
		/// </summary>
		public void RemoveIfExpression(int nIdx)
		{
			if (nIdx >= m_ifExprnsList.Count)
				return;
			IfExpression itemToRemove = (IfExpression)m_ifExprnsList[nIdx];
			m_ifExprnsList.Remove(itemToRemove);
		}

		public void RemoveThenAction(int nIdx)
		{
			if (nIdx >= m_thenActsList.Count)
				return;
			ThenAction itemToRemove = (ThenAction)m_thenActsList[nIdx];
			m_thenActsList.Remove(itemToRemove);
		}

		public ThenAction AddThenAction()
		{
			m_thenActsList.Add(new ThenAction());
			return (ThenAction)m_thenActsList[m_thenActsList.Count-1];
		}

		public void AddThenAction(ThenAction objThenAction)
		{
			m_thenActsList.Add(objThenAction);
		}

		/// <summary>
		/// Past the end gives null; a negative index throws.
		/// </summary>
		public IfExpression GetIfExpression(int nIdx)
		{
			if (nIdx >= m_ifExprnsList.Count)
				return null;
			return (IfExpression)m_ifExprnsList[nIdx];
		}

		public string GetIfExpressionStr(int nIdx)
		{
			if (nIdx >= m_ifExprnsList.Count)
				return "";
			IfExpression objIfExprn = (IfExpression)m_ifExprnsList[nIdx];
			return objIfExprn.GetExpressionStr();
		}

		/// <summary>
		/// The operator list comes from the first expression, and is null when there is none.
		/// </summary>
		public StringCollection GetIfOperatorList()
		{
			if (m_ifExprnsList.Count < 1)
				return null;
			IfExpression ifExpn = (IfExpression)m_ifExprnsList[0];
			if (ifExpn != null)
				return ifExpn.GetIfOperatorList();
			return null;
		}

		public ThenAction GetThenAction(int nIdx)
		{
			if (nIdx >= m_thenActsList.Count)
				return null;
			return (ThenAction)m_thenActsList[nIdx];
		}

		public string GetThenActionsStr(int nIdx)
		{
			if (nIdx >= m_thenActsList.Count)
				return "";
			ThenAction thnActn = (ThenAction)m_thenActsList[nIdx];
			return thnActn.GetActionStr();
		}

		// Returns False if error
		public bool Execute(ETController Controller,ref int nNextState,ref bool bRes)
		{
			if (Controller == null) return false;
			bool bResIfExprn     = false;
			bool bRetVal         = true;
			int nRow             = this.StartRow;
			bool blDbRdyLow                      = false;     // Set in IfExpression::Execute()
			bRes = false;

			// Seeds the accumulator with the identity for the operator: true for AND, false for
			// OR. With AND and results [T,F], the trace is true&&T=T, then T&&F=F. With no
			// expressions, bRes stays false and no action runs.
			if ((m_ifExprnsList.Count > 0) &&
				(m_ifLogicOper == "AND"))
			{
				bRes = true;
			}
			else
			{
				bRes = false;
			}

			// Unless the controller is polling DB ready, this calls EnterHDTDebugModeAll when
			// IsDBReadyAssertedAll reports false.
			bool stopPolling = Controller.PollDBRdy;
			bool isJTAGlinkCfg = Functions.JTAG.JTagOperation.IsDBReadyAssertedAll();
			if ((stopPolling == false) && (isJTAGlinkCfg == false))
				isJTAGlinkCfg = Functions.JTAG.JTagOperation.EnterHDTDebugModeAll();

			foreach (IfExpression ifExprnObj in m_ifExprnsList)
			{
				bRetVal = ifExprnObj.Execute(Controller,ref bResIfExprn,ref blDbRdyLow);
				// A low DB ready signal returns true at once, leaving nNextState untouched and
				// bRes as accumulated so far.
				if (blDbRdyLow)
				{
					return true;
				}

				// A failed expression stops evaluation; bRetVal stays false, so the action block
				// below is skipped and nNextState becomes -1.
				if (bRetVal == false)
				{
					break;
				}
				else
				{
					if (m_ifLogicOper == "AND")
					{
						bRes = bRes && bResIfExprn;
					}
					else
					{
						bRes = bRes || bResIfExprn;
					}
				}

				// Subscribers get consecutive row numbers starting at StartRow, one per expression
				// that completed, in list order.
				if (m_updateRes != null)
					m_updateRes(nRow++,ifExprnObj);
			}

			if ((bRetVal == true) &&
				(bRes != false))
			{
				int nIdxNextState = nNextState;
				ArrayList objListExitHDT = new ArrayList();
				ArrayList objListGotoState = new ArrayList();
				ArrayList objListStop = new ArrayList();

				// Actions are run in groups: ordinary actions run at once in list order. The
				// all-core Exit/Enter actions run next. Then only the first "Go to State" runs,
				// and finally only the first "Stop" runs.
				foreach (ThenAction thenActnObj in m_thenActsList)
				{
					// Every action starts from the incoming next state, not from the value a
					// previous action produced.
					nIdxNextState = nNextState;

					if ((thenActnObj.Action == "Exit HDT for All") ||
						(thenActnObj.Action == "Exit Resume for All") ||
						(thenActnObj.Action == "Exit RIP for All") ||
						(thenActnObj.Action == "Enter HDT for All"))
					{
						objListExitHDT.Add(thenActnObj);
					}
					else if (thenActnObj.Action == "Go to State")
					{
						objListGotoState.Add(thenActnObj);
					}
					else if (thenActnObj.Action == "Stop")
					{
						objListStop.Add(thenActnObj);
					}
					else
					{
						bRetVal = thenActnObj.Execute(Controller,ref nIdxNextState);
						if (bRetVal == false)
						{
							break;
						}
					}
				}


				foreach (ThenAction thenActnObj in objListExitHDT)
				{
					nIdxNextState = nNextState;
					bRetVal = thenActnObj.Execute(Controller,ref nIdxNextState);
					if (bRetVal == false)
					{
						break;
					}
				}


				foreach (ThenAction thenActnObj in objListGotoState)
				{
					nIdxNextState = nNextState;
					bRetVal = thenActnObj.Execute(Controller,ref nIdxNextState);
					break;
				}


				foreach (ThenAction thenActnObj in objListStop)
				{
					nIdxNextState = nNextState;
					bRetVal = thenActnObj.Execute(Controller,ref nIdxNextState);
					break;
				}

				// Takes the value left by the last action executed; if a Stop follows a Go to
				// State, the Stop's value wins. With no actions, nNextState is unchanged.
				nNextState = nIdxNextState;
			}
			else
			{
				nNextState = -1;
			}
			return bRetVal;
		}

		/// <summary>
		/// The delegate is copied, so the copy notifies the same subscribers. StateObject still
		/// names the original owner until State.Copy re-points it. Expressions are copied via
		/// IfExpression.Copy and actions via ThenAction.Copy.
		/// </summary>
		public Clause Copy()
		{
			Clause objClauseCopy = new Clause();
			objClauseCopy.m_updateRes = this.m_updateRes;
			objClauseCopy.StartRow = this.StartRow;
			objClauseCopy.EndRow = this.EndRow;
			objClauseCopy.IfLogicOperator = this.IfLogicOperator;
			objClauseCopy.StateObject = this.m_stateObj;

			foreach (IfExpression f in m_ifExprnsList)
			{
				IfExpression fCpy = f.Copy();
				objClauseCopy.AddIfExpression(fCpy);
			}
			foreach (ThenAction t in this.m_thenActsList)
			{
				ThenAction tCpy = t.Copy();
				objClauseCopy.AddThenAction(tCpy);
			}
			return objClauseCopy;
		}

		/// <summary>
		/// Passes the controller to every expression and action so each can re-bind its object
		/// references.
		/// </summary>
		public void ReplaceGlobalObjects(ETController controller)
		{
			foreach (IfExpression ifExp in m_ifExprnsList)
			{
				ifExp.ReplaceGlobalObjects(controller);
			}
			foreach (ThenAction thenAct in m_thenActsList)
			{
				thenAct.ReplaceGlobalObjects(controller);
			}
		}
	}

	[Serializable]
	public class IfExpression
	{
		private int m_node;
		private int m_core;

		private string m_operator;
		/// <summary>
		/// Applied to both operands before comparing; the default of all ones leaves values
		/// unmasked.
		/// </summary>
		private ulong m_mask;
		private int m_leftItemIdx;
		private string m_leftItem;
		private int m_leftRegAddrIdx;
		private string m_leftRegAddr;
		private int m_rightItemIdx;
		private string m_rightItem;
		private int m_rightRegAddrIdx;
		private string m_rightRegAddr;

		public int Node{
			get{return m_node;}
			set{m_node = value;}
		}
		public int Core{
			get{return m_core;}
			set{m_core = value;}
		}
		public string Operator{
			get{return m_operator;}
			set{m_operator = value;}
		}
		public ulong Mask{
			get{return m_mask;}
			set{m_mask = value;}
		}
		public string LeftItem{
			get{return m_leftItem;}
			set{m_leftItem = value;}
		}
		public string LeftRegAddr{
			get{return m_leftRegAddr;}
			set{m_leftRegAddr = value;}
		}

		public string RightItem{
			get{return m_rightItem;}
			set{m_rightItem = value;}
		}
		public string RightRegAddr{
			get{return m_rightRegAddr;}
			set{m_rightRegAddr = value;}
		}

		/// <summary>
		/// Holds "T" or "F" from the last Execute, while Data holds the last masked left operand in
		/// hex.
		/// </summary>
		private string m_res = "";
		public string Res{
			get{return m_res;}
		}

		private string m_data = "";
		public string Data{
			get{return m_data;}
		}
		/// <summary>
		/// May be an ArrayList of ArrayLists indexed by [node][core], a memory object read via
		/// GetMemoryData, or any object passed on to GetOperandValue.
		/// </summary>
		private object m_leftObj = null;
		public object LeftObj{
			get{return m_leftObj;}
			set{m_leftObj = value;}
		}
		private object m_rightObj = null;
		public object RightObj{
			get{return m_rightObj;}
			set{m_rightObj = value;}
		}
		public int LeftItemIdx
		{
			get
			{
				return m_leftItemIdx;
			}
			set
			{
				m_leftItemIdx = value;
			}
		}
		public int RightItemIdx
		{
			get
			{
				return m_rightItemIdx;
			}
			set
			{
				m_rightItemIdx = value;
			}
		}
		public int LeftRegAddrIdx
		{
			get
			{
				return m_leftRegAddrIdx;
			}
			set
			{
				m_leftRegAddrIdx = value;
			}
		}
		public int RightRegAddrIdx
		{
			get
			{
				return m_rightRegAddrIdx;
			}
			set
			{
				m_rightRegAddrIdx = value;
			}
		}

		/// <summary>
		/// The left item defaults to "TRUE", so a fresh expression always evaluates true and
		/// ignores the operator and the right side.
		/// </summary>
		public IfExpression()
		{
			m_node = -1;
			m_core = -1;
			m_leftItemIdx = -1;
			m_leftItem = "TRUE";
			m_leftRegAddrIdx = -1;
			m_leftRegAddr = "";
			m_operator = "";
			m_rightItemIdx = -1;
			m_rightItem = "";
			m_rightRegAddrIdx = -1;
			m_rightRegAddr = "";
			m_mask = ulong.MaxValue;
		}

		/// <summary>
		/// Joins the non-empty parts with spaces. For example, left "X", address "R", operator "=="
		/// and right "Y" give "X R == Y". The node and core suffix is added only when
		/// GetNodeCoreStr yields a non-empty node string.
		/// </summary>
		public string GetExpressionStr()
		{
			string strRet = m_leftItem;
			if (m_leftRegAddr != "")
			{
				strRet = strRet + " " + m_leftRegAddr;
			}
			if (m_operator != "")
			{
				strRet = strRet + " " + m_operator;
			}
			if (m_rightItem != "")
			{
				strRet = strRet + " " +  m_rightItem;
			}
			if (m_rightRegAddr != "")
			{
				strRet = strRet + " " + m_rightRegAddr;
			}
			string strNode = "";
			string strCore = "";
			ETController.GetNodeCoreStr(m_node,m_core,ref strNode,ref strCore);
			if (strNode.Length > 0)
				strRet += " (Node = " + strNode + ", Core = " + strCore + ")";
			return strRet;
		}

		public bool Execute(ETController controller,ref bool bRes,ref bool dbRdyLow)
		{
			if (controller == null) return false;
			bRes = false;
			bool retVal = true;
			object o = null;
			int curNode = m_node;
			int curCore = m_core;
			dbRdyLow = false;
			// These named left items are evaluated directly; the mask, operator and right side are
			// not used for them.
			if ("DBRdy high" == this.m_leftItem)
			{
				// Use node, core
				bRes = controller.IsDBRdyHigh(m_node,m_core);
			}
 			else if ("TRUE" == m_leftItem)
			{
				bRes = true;
			}
			else if ("FALSE" == m_leftItem)
			{
				bRes = false;
			}
			else if ("Breakpoint Status" == m_leftItem)
			{
				// Use none
				bRes = controller.IsBreakpointStatusTrue(m_leftRegAddr);
			}
			else if ("Operating Mode" == m_leftItem)
			{
				// Use node, core
				bRes = controller.IsOpModeTrue(m_node,m_core,m_leftRegAddr);
			}
			else
			{
				ulong leftOp = 0;
				ulong rightOp = 0;

				// GetNodeCoreIndex may change curNode and curCore. If either is negative, o stays
				// null and the value comes from GetOperandValue instead.
				if (this.LeftObj is ArrayList)
				{
					ArrayList outerList = this.LeftObj as ArrayList;
					controller.GetNodeCoreIndex(ref curNode,ref curCore);
                    if (curNode >= 0 && curCore >= 0)
					o = (outerList[curNode] as ArrayList)[curCore];

				}
				else
                    o = this.LeftObj;

                if (o != null && o is SPBMemDisasmObj)
                {
                    SPBMemDisasmObj spbMemDisasmObj = (SPBMemDisasmObj)o;
                    byte[] buf = controller.GetMemoryData(spbMemDisasmObj,ref dbRdyLow);
					if (buf == null && dbRdyLow == false)
					{
						retVal = false;
                    }


                    leftOp = HDTUtilities.ConvertByteArrayToUlong(buf);
                }
                else
                    leftOp = controller.GetOperandValue(m_node,m_core,m_leftItem,m_leftRegAddr,o,true,ref dbRdyLow);

				// On a low DB ready signal, it returns true with bRes false, and Res and Data keep
				// their previous values.
				if (dbRdyLow == true)
				{
					return true;
				}

				o = null;
				if (this.RightObj is ArrayList)
				{
					ArrayList outerList = this.RightObj as ArrayList;
					controller.GetNodeCoreIndex(ref curNode,ref curCore);
                    if (curNode >= 0 && curCore >= 0)
						o = (outerList[curNode] as ArrayList)[curCore];
				}
				else
                    o = this.RightObj;

                // After a failed left memory read, retVal is false, so the right side skips the
                // memory path and goes through GetOperandValue.
                if (retVal && o != null && o is SPBMemDisasmObj)
                {
                    SPBMemDisasmObj spbMemDisasmObj = (SPBMemDisasmObj) o;
                    byte[] buf = controller.GetMemoryData(spbMemDisasmObj,ref dbRdyLow);
					if (buf == null && dbRdyLow == false)
					{
						retVal = false;
                    }


                    rightOp = HDTUtilities.ConvertByteArrayToUlong(buf);
                }
                else
                    rightOp = controller.GetOperandValue(m_node,m_core,m_rightItem,m_rightRegAddr,o,false,ref dbRdyLow);

				if (dbRdyLow == true)
				{
					return true;
				}

                // Example: with mask 0xFF, left 0x1234 and right 0x34 both become 0x34, so "==" is
                // true.
                leftOp  &= m_mask;
                rightOp &= m_mask;

                // An empty or unknown operator falls through to false.
                if (m_operator == "==" && leftOp == rightOp)
                    bRes = true;
                else if (m_operator == "!=" && leftOp != rightOp)
                    bRes = true;
                else if (m_operator == "<=" && leftOp <= rightOp)
                    bRes = true;
                else if (m_operator == ">=" && leftOp >= rightOp)
                    bRes = true;
                else if (m_operator == "<" && leftOp < rightOp)
                    bRes = true;
                else if (m_operator == ">" && leftOp > rightOp)
                    bRes = true;
                else
                    bRes = false;

				// Formatted as 16 hex digits: 0x34 becomes "0000000000000034".
				m_data =  String.Format("{0:X16}",leftOp);
			}

			// Constant and breakpoint items clear Data. "DBRdy high" and "Operating Mode" leave it
			// as it was.
			if (("TRUE" == m_leftItem) ||
				("FALSE" == m_leftItem) ||
				("Breakpoint Status" == m_leftItem))
			{
				m_data = "";
			}

			m_res = bRes?"T":"F";

			return retVal;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so LeftObj and RightObj still point to the same objects as
		/// the source; ReplaceGlobalObjects re-points registers.
		/// </summary>
		public IfExpression Copy()
		{
			IfExpression ifExpStrCpy = (IfExpression)this.MemberwiseClone();
			return ifExpStrCpy;

		}
		/// <summary>
		/// A new collection each call, holding the six operators Execute compares.
		/// </summary>
		public StringCollection GetIfOperatorList()
		{
			StringCollection objStrCol = new StringCollection();
			objStrCol.Add("==");
			objStrCol.Add("!=");
			objStrCol.Add("<");
			objStrCol.Add(">");
			objStrCol.Add("<=");
			objStrCol.Add(">=");
			return objStrCol;
		}


		/// <summary>
		/// When the node and core resolve to a core, a Register operand is swapped for that core's
		/// register with the same ID; other objects are left as they are.
		/// </summary>
		public void ReplaceGlobalObjects(ETController controller)
		{
			Functions.PCB.Core core = controller.GetCore(m_node,m_core);
			if (m_leftObj is Functions.Registers.Register && core != null)
			{
                Functions.Registers.Register copyReg = (Functions.Registers.Register)m_leftObj;
                m_leftObj = core.RegisterArray.RegByID(copyReg.ID);
			}

			if (m_rightObj is Functions.Registers.Register && core != null)
			{
                Functions.Registers.Register copyReg = (Functions.Registers.Register)m_rightObj;
				m_rightObj = core.RegisterArray.RegByID(copyReg.ID);
			}
		}
	}
}
