/*
 * Collects ErrorInfo rows in insertion order and renders them as text. Each constructor first
 * resets the list through Init, then adds rows from a mapped source or from another list, and
 * finally calls SetErrorChild with itself.
 */
using System;
using System.Text;

namespace GarlaDor.Common {
	public class ErrorList : ResultBase {
		private MessageList m_oErrDic=null;
// --------- ErrorList --------- 
		public ErrorList() {
			Init();
			SetErrorChild(this);
		}
// --------- ErrorList --------- 
		public ErrorList(IIdentifierMap map,string source,string detail) {
			Init();
			Add(map,source,detail);
			SetErrorChild(this);
		}
// --------- ErrorList --------- 
		public ErrorList(ErrorList other) {
			Init();
			Add(other);
			SetErrorChild(this);
		}
// --------- Init --------- 
		private void Init() {
			// isValid is inherited from ResultBase, so every ErrorList, even an empty one, starts
			// out invalid.
			isValid=false;
			m_oErrDic=new MessageList();
		}
// --------- Add --------- 
		public void Add(ErrorList other) {
			if (other!=null) {
				for (int idx=0;idx<other.Count();idx++) {
					ErrorInfo objRow=other.Get(idx);
					Add(objRow);
				}
			}
		}
// --------- Add --------- 
		public void Add(IIdentifierMap map,string source,string detail) {
 			// The message is looked up from the code, not from the source, so an unknown source
 			// gives code 0 and whatever text the map has for 0.
 			int iCode=map.ToIdentifier(source);
 			string sMessage=map.ToName(iCode);
			ErrorInfo objRow=new ErrorInfo(iCode,source,sMessage,detail);
			Add(objRow);
		}
// --------- Add --------- 
		public void Add(ErrorInfo objRow) {
			m_oErrDic.Add(objRow);
		}
// --------- FormatAll --------- 
		public string FormatAll() {
			StringBuilder sb=new StringBuilder();
			for (int idx=0;idx<Count();idx++) {
				ErrorInfo objRow=Get(idx);
				// Puts one row per line, passing a space to FormatMessage, while GetMessage passes
				// a newline.
				sb.Append(objRow.FormatMessage(" ")+"\n");
			}
			return sb.ToString();
		}
// --------- GetMessage --------- 
		public string GetMessage(int index) {
			string line="";
			if (index<m_oErrDic.Count()) {
				ErrorInfo objRow=Get(index);
				line=objRow.FormatMessage("\n");
			}
			return line;
		}
// --------- Get --------- 
		public ErrorInfo Get(int index) {
			ErrorInfo objRow=null;
			// An index at or past Count returns null, and GetMessage then returns an empty string.
			if (index<m_oErrDic.Count()) {
				objRow=(ErrorInfo)m_oErrDic.Get(index);
			}
			return objRow;
		}
// --------- Count --------- 
		public int Count() {
			return m_oErrDic.Count();
		}
	}
}
