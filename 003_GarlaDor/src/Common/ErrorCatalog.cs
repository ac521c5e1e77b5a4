/*
 * Turns the source of an error, given as a "Class.Method" text, into a number, and that number
 * into a readable message. It also builds ErrorList objects from the two. CreateError hands the
 * catalog itself to a new ErrorList, which calls ToIdentifier on the source and then ToName on the
 * resulting code. The catalog holds no fields and ToIdentifier rebuilds its lookup table on each
 * call, so any instance, including the throwaway one made by GetError, gives the same answers.
 * Codes are grouped by hundreds: ToName first picks the hundred and then the exact code.
 */
namespace GarlaDor.Common {
	public class ErrorCatalog : IIdentifierMap {

// --------- ErrorCatalog --------- 
		public ErrorCatalog() {
		}
// --------- GetError --------- 
		public static ErrorList GetError(string source,string detail) {
			// Any new instance works here because the catalog keeps no state; the static entry
			// spares callers from creating one.
			ErrorCatalog err=new ErrorCatalog();
			return err.CreateError(source,detail);
		}
// --------- CreateError --------- 
		public ErrorList CreateError(string source,string detail) {
			// The catalog is passed in as the IIdentifierMap, so the new list gets its code from
			// ToIdentifier and its message from ToName below.
			return new ErrorList(this,source,detail);
		}
// --------- ToIdentifier --------- 
		public int ToIdentifier(string source) {
			// Stays 0 unless the lookup yields a code; ToName treats 0 as outside every range and
			// returns the undefined-error text.
			int iRetCode=0;
			// The table is built anew on every call, with codes stored as text and parsed below.
			// Each hundred holds one area: 1 to 11 servers, workflows and file access, 101 to 104
			// XML loading, 201 to 205 sending and protocol messages, 301 and 302 DNS questions and
			// punycode, 401 to 408 SQL access, 601 to 604 IDN setup, 701 to 712 maintenance and
			// input checks, 801 folder setup, 901 to 906 updates.
			StringTable oTab=new StringTable();
			oTab.Add("CBosUdpServer.InitServer","1");
			oTab.Add("CBosTcpServer.InitServer","2");
			oTab.Add("CBosUdpServer.StartWorkflow","3");
			oTab.Add("CBosTcpServer.StartWorkflow","4");
			oTab.Add("CWflDnsLookup.StartWorkflow","5");
			oTab.Add("CIdnDns.LoadIdnDns","6");
			oTab.Add("CResponseProcess.StartWorkflow","7");
			oTab.Add("CLookupProcess.StartWorkflow","8");
			oTab.Add("CDaLwFileaccess.Check4Folder","9");
			oTab.Add("CDaLwFileaccess.DeleteFile","10");
			oTab.Add("CDaLwFileaccess.Archive","11");
			oTab.Add("ClsLwXmlDocument.Load","101");
			oTab.Add("CDaLwXmlParser.Load","102");
			oTab.Add("ClsLwXmlDocument.LoadXml","103");
			oTab.Add("CDaLwXmlParser.LoadXml","104");
			oTab.Add("CBosUdpServer.Send","201");
			oTab.Add("CBosTcpServer.Send","202");
			oTab.Add("ClsProtocolMsg.Load","203");
			oTab.Add("ClsProtocolMsg.get_first_msg","204");
			oTab.Add("ClsProtocolMsg.Init","205");
			oTab.Add("ClsDnsQuestion.process_punycode","301");
			oTab.Add("ClsPunycodeConverter.trace_err","302");
			oTab.Add("","302");
			oTab.Add("CDaLwAccessSqlDb.ConnectDb","401");
			oTab.Add("CDaLwAccessSqlDb.DoSelect","402");
			oTab.Add("IDataaccess2Datawindow.GetInteger","403");
			oTab.Add("IDataaccess2Datawindow.GetString","404");
			oTab.Add("IDataaccess2Datawindow.GetDateTime","405");
			oTab.Add("IDataaccess2Datawindow.GetBoolean","406");
			oTab.Add("CDaLwAccessSqlDb.DisconnectDb","407");
			oTab.Add("CDaLwAccessSqlDb.DirectSql","408");
			oTab.Add("","501");
			oTab.Add("CIdnCharCollision.Init","601");
			oTab.Add("CIdnCharCollisionDetectionProtocol.InitProtocolList","602");
			oTab.Add("CIdnCharCollisionDetectionProtocol.Init","603");
			oTab.Add("CIdnTrust.Init","604");
			oTab.Add("CMaintainaceCtrl.Init","701");
			oTab.Add("CMtIdnCCD.Init","702");
			oTab.Add("CMaintainanceCtrl.ProcessMaintainanceRequest","703");
			oTab.Add("CMtSession.Init","704");
			oTab.Add("CMtPage.Init","705");
			oTab.Add("CIdnCharset.Init","706");
			oTab.Add("CMtSession.Process","707");
			oTab.Add("CMtPageBase.Init","708");
			oTab.Add("CMtPageAppConfig.Init","709");
			// These keys have no class prefix, so the source must be the bare method name to match
			// them.
			oTab.Add("ValidatePort","710");
			oTab.Add("ValidateHost","711");
			oTab.Add("ValidateIp","712");
			oTab.Add("CHttpConst.SET_FolderBase","801");
			oTab.Add("CDynamicUpdateConfig.LoadUpdateInfo","901");
			oTab.Add("CUpdates.LoadUpdates","902");
			oTab.Add("CUpdate.Process","903");
			oTab.Add("CUpdate.ReplaceConfig","904");
			oTab.Add("CUpdate.ExtendConfig","905");
			oTab.Add("CUpdate.AddFile","906");
			// Lookup is by the exact source text; for example "CBosTcpServer.Send" yields "202".
			string sCode=oTab.Get(source);
			// The text is parsed only when the lookup returns non-empty text. Every value in the
			// table is plain digits, so int.Parse always receives a valid number.
			if (sCode!=null && sCode.Length>0) {
				iRetCode=int.Parse(sCode);
			}
			return iRetCode;
		}
// --------- ToName --------- 
		public string ToName(int code) {
			// This default is returned for 0, for negative codes, for codes above 1000, and for
			// codes inside a range that have no matching case.
			string text=ErrorStrings.undef_errorinfo;
			int iCode=0;
			// Each branch covers one hundred, with the lower bound excluded: 100 falls in this
			// branch and 101 in the next. For example, 202 fails the first two tests, lands in
			// 201..300, and case 202 gives "Error Tcp Send.".
			if (code>0 && code<=100) {
				iCode=code;
				switch (iCode) {
					case 1:
						text="Error initializing udp server.";
						break;
					case 2:
						text="Erro initializing tcp server.";
						break;
					case 3:
						text="Error accessing udp socket.";
						break;
					case 4:
						text="Error accessing tcp socket.";
						break;
					case 5:
						text="Error dns lookup workflow.";
						break;
					case 6:
						text="Error load idn dns.";
						break;
					case 7:
						text="Error response process.";
						break;
					case 8:
						text="Error lookup process.";
						break;
					case 9:
						text="Fehler beim Zugriff auf das Filesystem";
						break;
					case 10:
						text="Fehler bei dem Versuch des Löschens einer Datei";
						break;
					case 11:
						text="Fehler bei der Archivierung eines Ordners";
						break;
					// A code in this range without its own case, such as 50, keeps the default
					// text.
					default:
						break;
				}
			} else if (code>100 && code<=200) {
				iCode=code;
				switch (iCode) {
					case 101:
						text="Error on accessing xml document.";
						break;
					case 102:
						text="Error on loading xml document.";
						break;
					case 103:
						text="Error on loading a xml structure.";
						break;
					case 104:
						text="Error on accessing a xml structure.";
						break;
					case 120:
						text="";
						break;
					default:
						break;
				}
			} else if (code>200 && code<=300) {
				iCode=code;
				switch (iCode) {
				case 201:
					text="Error Udp Send.";
					break;
				case 202:
					text="Error Tcp Send.";
					break;
				case 203:
					text="Fehler beim Laden des Message Protokolls";
					break;
				case 204:
					text="Fehler bei der Suche nach dem Protokoll Anfang";
					break;
				case 205:
					text="Fehler bei der Initialisierung eines Message Protokoll Objekts";
					break;
				default:
					break;
				}
			} else if(code>300 && code<=400){
				iCode=code;
				switch (iCode) {
				case 301:
					text="Fehler question processing";
					break;
				case 302:
					text="Punycode processing error.";
					break;
				case 330:
					text="";
					break;
				case 340:
					text="";
					break;
				case 350:
					text="";
					break;
					default:
						break;
				}
			} else if(code>400 && code<=500) {
				iCode=code;
				switch (iCode) {
				case 401:
					text="Fehler beim Aufbau einer DB Verbindung zu einem SQL Server";
					break;
				case 402:
					text="Fehler bei der Ausführung einer SELECT Anweisung auf einem SQL Server";
					break;
				case 403:
					text="Fehler bei der Auswertung eines Integer Feldes";
					break;
				case 404:
					text="Fehler bei der Auswertung eines Textfeldes";
					break;
				case 405:
					text="Fehler bei der Auswertung eines Datumsfeldes";
					break;
				case 406:
					text="Fehler bei der Auswertung eines boolschen Feldes";
					break;
				case 407:
					text="Fehler beim schließend der Verbindung zu einer Sql Datenbank";
					break;
				case 408:
					text="Fehler bei der Ausführung eines SQL Statements";
					break;
				default:
					break;
				}
			} else if (code>500 && code<=600) {
				iCode=code;
				switch(iCode) {
					case 501:
					text="";
						break;
					default:
						break;
				}
			} else if (code>600 && code<=700) {
				iCode=code;
				switch (iCode) {
					case 601:
						text="Error on initializing idn char collision object.";
						break;
					case 602:
						text="Error on initializing the IdnCharCollisionDetectionProtocol production protocol list.";
						break;
					case 603:
						text="Error on initializing the IdnCharCollisionDetectionProtocol.";
						break;
					case 604:
						text="Error on initializing a Idn trust object.";
						break;
					default:
						break;
				}
			} else if (code>700 && code<=800) {
				iCode=code;
				switch (iCode) {
					case 701:
						text="Error on initializing idn char collision detection maintainace.";
						break;
					case 702:
						text="Error on initializing a maintainance page.";
						break;
					case 703:
						text="Error on processing a maintainance request.";
						break;
					case 704:
						text="Error on initializing a maintainance session.";
						break;
					case 705:
						text="Error on initializing a maintainance page.";
						break;
					case 706:
						text="Error on initializing an idn charset.";
						break;
					case 707:
						text="Error on processing a mainainance request.";
						break;
					case 708:
						text="Error on processing a initializing the base maintainance page.";
						break;
					case 709:
						text="Error on initializing the application configuration page.";
						break;
					case 710:
						text="Error invalid port quoted.";
						break;
					case 711:
						text="Error invalid host name quoted.";
						break;
					case 712:
						text="Error invalid ip address quoted.";
						break;
					default:
						break;
				}
			} else if (code>800 && code<=900) {
				iCode=code;
				switch (iCode) {
				case 801:
					text="Error on setting the configuration folder base.";
					break;
				default:
					break;
				}
			} else if (code>900 && code<=1000) {
				iCode=code;
				switch (iCode) {
				case 901:
					text="Error on initializing dynamic update info.";
					break;
				case 902:
					text="Error on initializing new updates.";
					break;
				case 903:
					text="Error on processing a new update.";
					break;
				case 904:
					text="Error on processing a config replace update.";
					break;
				case 905:
					text="Error on processing a config extend update.";
					break;
				case 906:
					text="Error on processing an add file update.";
					break;
				default:
					break;
				}
			}
			// The messages come back as written, some in English and some in German; no
			// translation happens here.
			return text;
		}
	}
}
