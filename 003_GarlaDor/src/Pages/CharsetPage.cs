/*
 * Renders and edits an admin page that shows two character sets side by side as HTML grids (an
 * origin set on the left, an IDN collision set on the right) and lists the known character
 * collisions between them with sample test domains. Init loads the charsets, the config values and
 * the table template. ProcessCommand reads the request, stores the chosen charset names and
 * updates or deletes entries in the shared CollisionController. Render then fills the page
 * placeholders, using the fields set by the two earlier calls. Init must run before the other two,
 * because they depend on the charsets collection and the template fields it fills.
 */
using System;
using System.Text;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Configuration;
		
namespace GarlaDor.Pages
{
	/// <summary>
	/// Verwaltung der IDNccd (Manager)
	/// </summary>
	public class CharsetPage : PageBase
	{
		#region properties
		/// <summary>
		/// Name of the charset drawn in the left grid, with radio buttons; an empty name suppresses
		/// that grid.
		/// </summary>
		private string charsetOrigin = "";
		/// <summary>
		/// Name of the charset drawn in the right grid, with checkboxes; it is also the filter set
		/// for the collision table.
		/// </summary>
		private string charsetIdnCcd = "";
		/// <summary>
		/// Overridden by the config key "tdcount"; the grid code closes a row when the column
		/// counter reaches this value minus one.
		/// </summary>
		private int cellsPerRow = 8; // Anzahl der Zeichen pro Zeile
		/// <summary>
		/// Filled in Init; stays null until then, and every rendering method dereferences it.
		/// </summary>
		private CharsetCollection charsets = null;
		private string charFontSize = "14"; // Schriftgröße für Zeichen im ASCII-Teil
		private string codeFontSize = "8"; // Schriftgröße für Zeichenbeschreibung im ASCII-Teil
		/// <summary>
		/// Collision store that is shared with the caller; it is read by Render and changed by
		/// ProcessCommand.
		/// </summary>
		private CollisionController idnCcd = null;
		/// <summary>
		/// File name of the collision table template; Render reads it again through RenderTemplate.
		/// </summary>
		private string tableTemplateName = null;
		/// <summary>
		/// Markup for a single inner table row, cut out of tableTemplate by getIdnCCDTemplate.
		/// </summary>
		private string tableRowTemplate = ""; // IDNccd inhalt der tabelle
		/// <summary>
		/// Outer table markup; after getIdnCCDTemplate runs, it contains
		/// "&lt;%idnccdtablepart%&gt;" where the row block used to be.
		/// </summary>
		private string tableTemplate = "";
		/// <summary>
		/// Test domain pattern from "testdom_base"; the substring "--chr--" is replaced by the
		/// colliding character in several encodings.
		/// </summary>
		private string testDomainBase = "";
		/// <summary>
		/// Set from the request on every call; the value "1" switches off the charset filters in
		/// the collision table.
		/// </summary>
		private string showAll = "";
		#endregion
		/// <summary>
		/// Keeps parameterless construction out of reach, so instances are created only through the
		/// public constructor.
		/// </summary>
		private CharsetPage()
		{
		}

		#region constructors-and-destructors
		/// <summary>
		/// Passes the page name, config and page controller to PageBase and keeps the collision
		/// controller for later requests.
		/// </summary>
		public CharsetPage(string ySeitenname
			, StringTable objPageConfig
			, CollisionController objIdnCCD
			, PageController objPageCtrl)
			: base(ySeitenname
			, objPageConfig
			, objPageCtrl)
		{
			this.idnCcd = objIdnCCD;	}
		#endregion

		#region public-methods
		/// <summary>
		/// Initialisierung
		/// </summary>
		/// <returns></returns>
		public override ResultBase Init()
		{
			ResultBase rValue = new SuccessResult();
			// Errors are collected instead of returned at once, so one failed step does not skip
			// the steps after it.
			ErrorList objColError=new ErrorList();
			StringBuilder objSbTemplate=new StringBuilder();
			try
			{
				// Initialisierung der Basisklasse
				ResultBase objBaseCall = base.Init();

				// Wurden Fehler bei der Initialisierung der Basisklasse festgestellt?
				if (!objBaseCall.IsValid())
				{
					// Fehler hinzufügen
					objColError.Add(objBaseCall.Error());
				}

				// Zeichensätze

				this.charsets = new CharsetCollection();
				// The "charsets" config value is passed to LoadAll unchanged; a failure is
				// recorded, but the remaining settings are still read.
				objBaseCall=this.charsets.LoadAll(this.Config.Get("charsets"));
				if (!objBaseCall.IsValid())
				{
					// Fehler hinzufügen
					objColError.Add(objBaseCall.Error());
				}
					

				// Konfiguration von Parameter für die Maske
				string sConfig=Config.Get("charsetorigin");
				// Each optional setting replaces its default only when it is present and
				// non-empty.
				if(sConfig!=null&&sConfig!="")
				{
					this.charsetOrigin=sConfig;
				}
				sConfig=Config.Get("charsetidnccd");
				if(sConfig!=null&&sConfig!="")
				{
					this.charsetIdnCcd=sConfig;
				}
				
				sConfig=Config.Get("tdcount");
				if(sConfig!=null&&sConfig!="")
				{
					// A non-numeric value throws here; the catch below records it, and the
					// settings after this line are then not read.
					this.cellsPerRow=int.Parse(sConfig);
				}
				
				sConfig=Config.Get("fontcs");
				if(sConfig!=null&&sConfig!="")
				{
					this.charFontSize=sConfig;
				}
				sConfig=Config.Get("fontcode");
				if(sConfig!=null&&sConfig!="")
				{
					this.codeFontSize=sConfig;
				}				
				sConfig=Config.Get("templ_idnccdtable");
				if(sConfig!=null&&sConfig!="")
				{
					this.tableTemplateName=sConfig;
					// Hole die Idn-CCD-Tabelle
					FileAccess objTempl= new FileAccess();
					// Reads the template file into objSbTemplate, passing
					// AppConstants.CP_MAINTAINACNE as the third argument.
					objBaseCall=objTempl.ReadTextFile(sConfig,objSbTemplate,AppConstants.CP_MAINTAINACNE);
					if (!objBaseCall.IsValid())
					{
						// Fehler hinzufügen
						objColError.Add(objBaseCall.Error());
					}
					else
					{
						this.tableTemplate=objSbTemplate.ToString();
						// Must run after tableTemplate is assigned, because getIdnCCDTemplate
						// reads that field and rewrites it.
						this.tableRowTemplate=getIdnCCDTemplate();
					}
				}
				// Read without a default; Render later calls Replace on it, so the key is expected
				// to exist.
				this.testDomainBase=this.Config.Get("testdom_base");
			}
			catch(System.Exception eX)
			{
				// Any exception ends initialisation early and is recorded together with the page
				// name.
				objColError.Add(ErrorCatalog.GetError("CMtIdnCCD.Init",eX.Message+";"+FormatContext("Pagename:--s1--",this.PageName,"")));
			}
			// Falls Fehler aufgetreten sind, dann einen entsprechenden Ergebnisobjekt erzeugen
			if(objColError.Count()>0)
			{
				// With at least one error, the SuccessResult is replaced by an ErrorList that
				// holds all collected errors.
				rValue = new ErrorList(objColError);
			}

			// Rückgabe des Ergebnisses
			return rValue;
		}

		/// <summary>
		/// Abarbeiten der Anfrage von den Client
		/// </summary>
		/// <param name="objRequParam"></param>
		public override void ProcessCommand(StringTable objRequParam)
		{
			StringTable objSelSet=new StringTable();
			// Read on every request, so "show all" lasts only for the request that carries it.
			this.showAll=objRequParam.Get("showallidnccd");
			// The three commands are mutually exclusive, and they are checked in this order;
			// "loadcharset" only changes which charsets are shown.
			if(objRequParam.Contains("loadcharset"))
			{
				this.charsetOrigin=objRequParam.Get("charset_origin");
				this.charsetIdnCcd=objRequParam.Get("charset_idnccd");
			}
			else if(objRequParam.Contains("updatecharset"))
			{
				// An update also keeps the current selection, so the page redraws the same pair of
				// charsets afterwards.
				this.charsetOrigin=objRequParam.Get("charset_origin");
				this.charsetIdnCcd=objRequParam.Get("charset_idnccd");

				// nun Charset aus dem Idn-CCD entfernen
				string sTop="";
				// Without a selected radio button, objSelSet stays empty and the update below is
				// skipped.
				if(objRequParam.Contains("chk_charset_origin"))
				{
					sTop=objRequParam.Get("chk_charset_origin");
					// Builds a map from hex code to description for every checked right-grid box,
					// e.g. "chk_charset_idnccd_0430" with value "0430".
					objSelSet=getSelectedCS(objRequParam,"chk_charset_idnccd");
				}
				
				if(objSelSet.Count()>0 && idnCcd!=null)
				{
					// The radio value is a hex code point, e.g. "E9" becomes 233; together with
					// its description it is linked to every checked character.
					idnCcd.UpdateCharCollisions(int.Parse(sTop,System.Globalization.NumberStyles.HexNumber),this.charsets.FindDescription(sTop),objSelSet);
				}
			}
			else if(objRequParam.Contains("deleteccd"))
			{
				// Maps the last underscore-separated part of each matching key to its value, then
				// deletes those collisions from the store.
				objSelSet=getSelectedIdnCCD(objRequParam,"chk_idnccd");
				if(objSelSet.Count()>0)
				{
					idnCcd.DeleteCharCollisions(objSelSet);
				}
			}
		}

		public override string Render()
		{
			// The base page markup still contains the <%...%> placeholders that the lines below
			// fill.
			string sPage=base.Render();
			string option_charsetorigin=getSelectOptions(this.charsetOrigin);
			string option_charsetidnccd=getSelectOptions(this.charsetIdnCcd);
			sPage=sPage.Replace("<%option_charsetorigin%>",option_charsetorigin);
			sPage=sPage.Replace("<%option_charsetidnccd%>",option_charsetidnccd);
			
			// The right grid is built first, because whether it highlights anything decides
			// whether the left grid may highlight.
			bool highlighted=false;
			if(this.charsetIdnCcd.Length>0)
			{
				string charsetidnccd=getCharSet(this.charsetIdnCcd,"idnccd",this.idnCcd,this.charsetOrigin);
				// The row markup always starts with "<tr>", so a match is never at index 0 and
				// ">0" detects any highlighted cell.
				if(charsetidnccd.IndexOf("tdinnerhighlighted")>0)
				{
					highlighted=true;
				}
				sPage=sPage.Replace("<%charsetidnccd%>",charsetidnccd);
			}
			// When a charset name is empty, its placeholder is left unreplaced in the page.
			if(this.charsetOrigin.Length>0)
			{
				string charsetorigin=getCharSetOrigin(this.charsetOrigin,this.idnCcd,highlighted,this.charsetIdnCcd);
				sPage=sPage.Replace("<%charsetorigin%>",charsetorigin);
			}
			
			// IDNccd-Tabelle
			this.tableTemplate=RenderTemplate(this.tableTemplateName);
			// Cuts the row block out of the freshly loaded template again, leaving the
			// "<%idnccdtablepart%>" slot in tableTemplate.
			this.tableRowTemplate=	getIdnCCDTemplate(); // IDNccd raussuchen
			sPage=sPage.Replace("<%idnccdtable%>",getIdnCCDTable(tableTemplate, tableRowTemplate,this.idnCcd));

			return sPage;
		}
		#endregion

		#region private-converting-methods

		
		/// <summary>
		/// Extracts the markup between "&lt;%idnccdtablebegin%&gt;" and "&lt;%idnccdtableend%&gt;"
		/// and replaces the whole block, markers included, with "&lt;%idnccdtablepart%&gt;".
		/// Example: "A&lt;%idnccdtablebegin%&gt;ROW&lt;%idnccdtableend%&gt;B" leaves tableTemplate
		/// as "A&lt;%idnccdtablepart%&gt;B" and returns "ROW". Both markers must be present and in
		/// this order, otherwise Substring throws.
		/// </summary>
		private string getIdnCCDTemplate()
		{
			string sBegin="<%idnccdtablebegin%>";
			string sEnd="<%idnccdtableend%>";
			int ibeg=this.tableTemplate.IndexOf(sBegin);
			int iend=this.tableTemplate.IndexOf(sEnd);
			string searchedIdnCCDTmpl=this.tableTemplate.Substring(ibeg,(iend-ibeg)+sEnd.Length);
			this.tableTemplate=this.tableTemplate.Replace(searchedIdnCCDTmpl,"<%idnccdtablepart%>");
			searchedIdnCCDTmpl=searchedIdnCCDTmpl.Replace(sEnd,"");
			searchedIdnCCDTmpl=searchedIdnCCDTmpl.Replace(sBegin,"");
			return searchedIdnCCDTmpl;
		}
		
		/// <summary>
		/// Builds one &lt;option&gt; per loaded charset, numbered from 1, and marks the option
		/// whose name equals selectedName as selected.
		/// </summary>
		private string getSelectOptions(string selectedName)
		{
			StringBuilder rValue= new StringBuilder(100);
			for(int i=0;i<this.charsets.Count();i++)
			{
				int idx=i+1;				
				IdnCharset objcon = this.charsets.GetCharset(i);
				string sTemplName=objcon.GetCharsetName();
				if(sTemplName==selectedName)
				{
					rValue.Append("<option selected name='"+sTemplName+"' value='"+sTemplName+"'>"+idx+" "+sTemplName+"</option>\n");
				}
				else
				{
					rValue.Append("<option name='"+sTemplName+"' value='"+sTemplName+"'>"+idx+" "+sTemplName+"</option>\n");
				}
			}

			return rValue.ToString();
		}
		
		/// <summary>
		/// Draws one charset as a grid of checkbox cells named
		/// "chk_charset_&lt;suffix&gt;_&lt;hex&gt;". A cell is highlighted when its character has a
		/// collision with a character of ccdCharsetName. An unknown charsetName gives an empty
		/// string.
		/// </summary>
		private string getCharSet(string charsetName, string nameSuffix, CollisionController objIdnCCD, string ccdCharsetName)
		{
			StringBuilder rValue = new StringBuilder(1000);
			IdnCharset objCs=this.charsets.GetCharset(charsetName);
			IdnCharset objIdnCCDCs=this.charsets.GetCharset(ccdCharsetName);
			// Read before the null check, so the collision controller is needed even when the
			// charset is not found.
			IdnCharCollisions objColIdnCCD = objIdnCCD.GetCharCollisionStore();
			ObjectDictionary objCol = objColIdnCCD.GetCollisions();
			if (objCs != null)
			{
				int col=0;
				for (int i=0; i < objCs.Count(); i++)
				{
					string style=" class='tdinnereven' ";
					string chr=objCs.GetDescription(i);
					string unicode=objCs.GetUnicodeAt(i);
					string title=" title='"+chr+"' ";
					// Hex to decimal for the HTML numeric entity, e.g. "E9" gives 233, written as
					// "&#233;".
					int dec=int.Parse(unicode,System.Globalization.NumberStyles.HexNumber);
					string decimalUnicode=dec.ToString();

					// Even and odd positions alternate the cell class, counted over the whole
					// charset and not per row.
					if(i%2>0)
					{
						style=" class='tdinnerodd' ";
					}

					// A return value of -1 means that no collision entry for this code point has a
					// partner in the other charset.
					int idx=findCollisionIndex(objCol,decimalUnicode,objIdnCCDCs);
					if(idx>=0)
					{
						CharCollision obj=(CharCollision)objCol.Get(idx);
						// The highlight class replaces the even/odd class, which also lets Render
						// detect it by its class name.
						if(obj.HasCollisions())
						{
							style=" class='tdinnerhighlighted' ";
						}
					}
					// Row layout: column 0 opens a <tr>, column cellsPerRow-1 closes it and resets
					// the counter. With 8 per row and 10 characters, positions 0–7 fill row one,
					// and 8–9 open row two, which the check after the loop closes.
					if(col==0)
					{
						rValue.Append("<tr><td "+title+" "+style+" align=center><div style='font-weight:bold;font-size:"+this.charFontSize+"'>&#"+decimalUnicode+";</div><div><input type=checkbox name='chk_charset_"+nameSuffix+"_"+unicode+"' value='"+unicode+"'></div><div style='font-size:"+this.codeFontSize+"'>"+unicode+"</div></td>");
						col++;
					}
					else if(col==this.cellsPerRow-1)
					{
						rValue.Append("<td "+title+" "+style+" align=center><div style='font-weight:bold;font-size:"+this.charFontSize+"'>&#"+decimalUnicode+";</div><div><input type=checkbox name='chk_charset_"+nameSuffix+"_"+unicode+"' value='"+unicode+"'></div><div style='font-size:"+this.codeFontSize+"'>"+unicode+"</div></td></tr>");
						col=0;
					}
					else
					{
						col++;
						rValue.Append("<td "+title+" "+style+" align=center><div style='font-weight:bold;font-size:"+this.charFontSize+"'>&#"+decimalUnicode+";</div><div><input type=checkbox name='chk_charset_"+nameSuffix+"_"+unicode+"' value='"+unicode+"'></div><div style='font-size:"+this.codeFontSize+"'>"+unicode+"</div></td>");
					}			
				}
				// Closes a row that is left incomplete when the character count is not a multiple
				// of cellsPerRow.
				if(col>0)
				{
					rValue.Append("</tr>");
				}						

			}
			return rValue.ToString();
		}


		/// <summary>
		/// Draws the origin charset as radio cells named "chk_charset_origin", each linked to the
		/// anchor of its table group. A cell is highlighted only when the right grid had a
		/// highlight and some collision entry whose code point lies in ccdCharsetName lists this
		/// character as a collision.
		/// </summary>
		private string getCharSetOrigin(string charsetName, CollisionController objIdnCCD, bool highlighted, string ccdCharsetName)
		{
			StringBuilder rValue = new StringBuilder(1000);
			IdnCharset objCs=this.charsets.GetCharset(charsetName);
			IdnCharset objIdnCCDCs=this.charsets.GetCharset(ccdCharsetName);
			IdnCharCollisions objColIdnCCD = objIdnCCD.GetCharCollisionStore();
			ObjectDictionary objCol = objColIdnCCD.GetCollisions();
			if (objCs != null)
			{
				int col=0;
				for (int i=0; i < objCs.Count(); i++)
				{
					string chr=objCs.GetDescription(i);
					string unicode=objCs.GetUnicodeAt(i);
					int dec=int.Parse(unicode,System.Globalization.NumberStyles.HexNumber);
					string decimalunicode=dec.ToString();
					string style=" class='tdinnereven' ";
					string title=" title='"+chr+"' ";
					if(i%2>0)
					{
						style=" class='tdinnerodd' ";
					}
					if(highlighted==true && isCollisionOf(objCol, decimalunicode, objIdnCCDCs))
					{
						style=" class='tdinnerhighlighted' ";
					}
					// Left-pads the hex code to four digits for the anchor name, e.g. "E9" becomes
					// "00E9"; codes of four or more digits stay as they are.
					string textdeckl=unicode;
					if(textdeckl.Length==1)
					{
						textdeckl="000"+unicode;
					}
					else if(textdeckl.Length==2)
					{
						textdeckl="00"+unicode;
					}
					else if(textdeckl.Length==3)
					{
						textdeckl="0"+unicode;
					}
					if(col==0)
					{
						rValue.Append("<tr><td "+title+" "+style+" align=center><a href=\"#"+textdeckl+"\"><div style='font-weight:bold;font-size:"+this.charFontSize+"'>&#"+decimalunicode+";</div></a><div><input type=radio name='chk_charset_origin' value='"+unicode+"'></div><div style='font-size:"+this.codeFontSize+"'>"+unicode+"</div></td>");
						col++;
					}
					else if(col==this.cellsPerRow-1)
					{
						rValue.Append("<td "+title+" "+style+" align=center><a href=\"#"+textdeckl+"\"><div style='font-weight:bold;font-size:"+this.charFontSize+"'>&#"+decimalunicode+";</div></a><div><input type=radio name='chk_charset_origin' value='"+unicode+"'></div><div style='font-size:"+this.codeFontSize+"'>"+unicode+"</div></td></tr>");
						col=0;
					}
					else
					{
						col++;
						rValue.Append("<td "+title+" "+style+" align=center><a href=\"#"+textdeckl+"\"><div style='font-weight:bold;font-size:"+this.charFontSize+"'>&#"+decimalunicode+";</div></a><div><input type=radio name='chk_charset_origin' value='"+unicode+"'></div><div style='font-size:"+this.codeFontSize+"'>"+unicode+"</div></td>");
					}		
				}
				if(col>0)
				{
					rValue.Append("</tr>");
				}						

			}
			return rValue.ToString();
		}
		
		/// <summary>
		/// Returns the index of the first collision entry whose code point equals decimalUnicode
		/// and that has a collision partner inside objCs, or -1. A null objCs always gives -1. The
		/// comparison uses decimal strings, because the cell code works with decimal text.
		/// </summary>
		private  int findCollisionIndex(ObjectDictionary objColDic, string decimalUnicode, IdnCharset objCs)
		{
			int rValue=-1;

			// The loop stops at the first matching entry.
			for(int i1=0;i1<objColDic.Count()&&rValue<0;i1++)
			{
				CharCollision objGlyphInfo = (CharCollision)objColDic.Get(i1);
				if(objCs!=null && objGlyphInfo.HasCollisions() && decimalUnicode==objGlyphInfo.GetUnicode().ToString())
				{
					ObjectDictionary objColCharCollDic = objGlyphInfo.GetCollisions();
					bool found=false;
					for (int i2=0; i2 < objColCharCollDic.Count() && !found; i2++)
					{
						// Extrahieren der Testdomaineninformation für den Testdomainencharacter
						CharCollision testDomainChar = (CharCollision)objColCharCollDic.Get(i2);
						int utInteger = testDomainChar.GetUnicode();
						// The inner loop only needs one partner inside the charset to count as a
						// match.
						if (objCs.ContainsCodePoint(utInteger))
						{
							found=true;
						}
					}
					if(found)
					{
						rValue=i1;
					}
				}
			}
			return rValue;
		}

		/// <summary>
		/// Any exception, from bad hex text or from a null charset, is swallowed and yields false.
		/// </summary>
		private bool isInLeftCharset(string hexCode, IdnCharset objCsLeft)
		{
			bool rValue = false;

			// A missing charset makes ContainsCodePoint throw, which the catch turns into "not
			// contained".
			try
			{
				int icode=int.Parse(hexCode,System.Globalization.NumberStyles.HexNumber);
				rValue=objCsLeft.ContainsCodePoint(icode);
			}
			catch(Exception)
			{
			}
			return rValue;
		}
		
		/// <summary>
		/// Same logic as isInLeftCharset, applied to the right-hand charset.
		/// </summary>
		private bool isInRightCharset(string hexCode, IdnCharset objCsRight)
		{
			bool rValue = false;
			try
			{
				int icode=int.Parse(hexCode,System.Globalization.NumberStyles.HexNumber);
				rValue=objCsRight.ContainsCodePoint(icode);
			}
			catch(Exception)
			{
			}
			return rValue;
		}

		/// <summary>
		/// True when at least one entry in the list has collisions and a code point inside
		/// objIdnCCDCs; the loop stops at the first such entry.
		/// </summary>
		private bool containsCcdChar(MessageList objCharCollObjColl, IdnCharset objIdnCCDCs)
		{
			bool rValue=false;
			for(int i1=0;i1<objCharCollObjColl.Count()&&!rValue;i1++)// outer Loop - Die Gesamte Auflistung der Verwechselbaren Testdomains
			{
				CharCollision objGlyphInfo = (CharCollision)objCharCollObjColl.Get(i1);
				if(objGlyphInfo.HasCollisions())
				{
                    //IDNA-TLDZeichen im CCD
					int testDomainIDNACharAsInteger=objGlyphInfo.GetUnicode();
					if(objIdnCCDCs.ContainsCodePoint(testDomainIDNACharAsInteger))
					{
						rValue=true;
					}
				}
			}			
			return rValue;
		}

		/// <summary>
		/// True when some entry with collisions, whose own code point lies in objCs, lists
		/// decimalUnicode among its colliding characters. The search over entries stops at the
		/// first hit.
		/// </summary>
		private bool isCollisionOf(ObjectDictionary objColDic, string decimalUnicode, IdnCharset objCs)
		{
			bool rValue=false;
			for(int i1=0;i1<objColDic.Count()&&rValue==false;i1++)
			{
				CharCollision objGlyphInfo = (CharCollision)objColDic.Get(i1);
				if(objGlyphInfo.HasCollisions())
				{
					int origintlucode=objGlyphInfo.GetUnicode();
					// Only entries from the given charset count; the colliding character itself is
					// matched by its decimal string below.
					if(objCs.ContainsCodePoint(origintlucode))
					{
						ObjectDictionary objColCharCollDic = objGlyphInfo.GetCollisions();
						for (int i2=0; i2 < objColCharCollDic.Count(); i2++)
						{
							CharCollision testDomainChar = (CharCollision)objColCharCollDic.Get(i2);
							if (decimalUnicode==testDomainChar.GetUnicode().ToString())
							{
								rValue=true;
							}
						}
					}
				}
			}
			return rValue;
		}

		
		/// <summary>
		/// Builds the collision table. Pass one inverts the store, grouping every entry under each
		/// of its colliding characters, keyed by "hex;description". Pass two writes one outer block
		/// per group and one inner row per entry. Unless showAll is "1", the left charset limits
		/// the group characters and the right charset limits the entries.
		/// </summary>
		private string getIdnCCDTable(string outerTemplate,string innerTemplate,CollisionController objIdnCCD)
		{
			// objColDic -> Collection für Testdomains
			IdnCharCollisions objColIdnCCD = objIdnCCD.GetCharCollisionStore();
			ObjectDictionary objColDic = objColIdnCCD.GetCollisions();
			ObjectDictionary objColTestDomGrouping = new ObjectDictionary(); // Für Gruppen-IDN
			IdnCharset objCsLeft = this.charsets.GetCharset(this.charsetOrigin);
			IdnCharset objCsRight = this.charsets.GetCharset(this.charsetIdnCcd);

			// innere Schleife abarbeiten 
			for(int i1=0;i1<objColDic.Count();i1++) // outer Loop - Die Gesamte Auflistung der Verwechselbaren Testdomains
			{
				CharCollision objGlyphInfo = (CharCollision)objColDic.Get(i1);
				if(objGlyphInfo.HasCollisions())
				{
					// Without "show all", only entries whose own code point lies in the right
					// charset are considered.
					if(this.showAll=="1"||isInRightCharset(objGlyphInfo.GetUnicodeHex(),objCsRight)==true )
					{
						ObjectDictionary objColCharCollDic = objGlyphInfo.GetCollisions();
						for (int i2=0; i2 < objColCharCollDic.Count(); i2++)
						{
							// Extrahieren der Testdomaineninformation für den Testdomainencharacter
							CharCollision testDomainChar = (CharCollision)objColCharCollDic.Get(i2);
							// Without "show all", only colliding characters from the left charset
							// become groups.
							if(this.showAll=="1"||isInLeftCharset(testDomainChar.GetUnicodeHex(),objCsLeft)==true) // Testdomainencharacter-Unicode
							{					
								// The group key joins hex code and description with ';'; later it
								// is split on ';' to get both parts back.
								string ut=testDomainChar.GetUnicodeHex()+";"+testDomainChar.GetDescription();
								// The first entry creates the group; the else branch adds further
								// entries but skips any entry already in the list.
								if(!objColTestDomGrouping.Contains(ut))
								{
									MessageList aChar = new MessageList();
									aChar.Add(objGlyphInfo);
									objColTestDomGrouping.Add(ut,aChar);
								}
								else
								{
									// Prüfe ob das Testdomaineingabe schon verarbeitet wurde (würde zu einer doppelten Anzeige führen)
									// Dies ist z.B. der Fall bei Idn-Mischung wenn ein IDN-Zeichen prinzipiell an mehreren Stellen verwendet werden.
									// Geprüft wird hier auf Unicode der Zeichen.
									MessageList aChar= (MessageList)objColTestDomGrouping.Get(ut);
									if(!aChar.Contains(objGlyphInfo))
									{
										aChar.Add(objGlyphInfo);
									}
								}
							}
						}
					}
				}
			}
			StringBuilder rValue=new StringBuilder();
			// Erzeugen einer IDNA - Testdomainenliste für die Gruppen
			for (int ii=0;ii<objColTestDomGrouping.Count();ii++)
			{
				StringBuilder sbTableRow=new StringBuilder();
				// arrS1[0] is the hex code and arrS1[1] the description, as built into the key
				// above.
				string sUKey=objColTestDomGrouping.GetKeyAsString(ii);
				string[] arrS1=sUKey.Split(';');				
				MessageList objlDictOriginChar = (MessageList)objColTestDomGrouping.Get(ii);

				string trstyle="tdoutereven";
				if(ii%2>0)
				{
					trstyle="tdouterodd";
				}
				// This highlight applies only in "show all" mode, for groups whose character is in
				// the left charset and that contain an entry from the right charset.
				if(this.showAll=="1"&&isInLeftCharset(arrS1[0],objCsLeft)==true&&containsCcdChar(objlDictOriginChar,objCsRight)==true) // doppelte Testdomainenzeichen
				{
					trstyle="tdinnerhighlighted";
				}
				// Anchor target matching the link in the left grid, padded to four hex digits in
				// the same way.
				string textdeckl=arrS1[0];
				if(textdeckl.Length==1)
				{
					textdeckl="000"+arrS1[0];
				}
				else if(textdeckl.Length==2)
				{
					textdeckl="00"+arrS1[0];
				}
				else if(textdeckl.Length==3)
				{
					textdeckl="0"+arrS1[0];
				}
				// Fills the outer template; its "<%idnccdtablepart%>" slot is replaced after all
				// inner rows of the group are built.
				String sSectionTrSingleOuter = outerTemplate.Replace("<%originchar%>","&#x"+arrS1[0]+";").Replace("<%originchar_unicode_link%>",textdeckl).Replace("<%originchardescription%>",arrS1[1]).Replace("<%tdouterclass%>",trstyle);
				for(int i2=0;i2<objlDictOriginChar.Count();i2++)// inner Loop - Die Zeichen einen Quellzeichens, die verliefert werden können			
				{
					CharCollision objIDNATestdomCharInfo = (CharCollision)objlDictOriginChar.Get(i2);
					// Applies the right-charset filter again, because a group can collect entries
					// that came through in "show all" mode.
					if(this.showAll=="1"||isInRightCharset(objIDNATestdomCharInfo.GetUnicodeHex(),objCsRight)==true) 
					{
						string sSectionTrSingleInner=innerTemplate.Replace("<%idnchar_unicode%>",objIDNATestdomCharInfo.GetUnicodeHex().ToString()).Replace("<%originchar_unicode%>",arrS1[0]);
									
						// The first two bytes of the int's bytes are read as a single UTF-16LE
						// code unit, so only one BMP character goes into the test domain.
						byte[] bytes = BitConverter.GetBytes(objIDNATestdomCharInfo.GetUnicode());
						// Re-encodes that code unit to UTF-8, e.g. U+00E9 gives the bytes C3 A9.
						byte[] nameBytesUtf8 = System.Text.Encoding.Convert(System.Text.Encoding.Unicode,System.Text.Encoding.UTF8,bytes, 0, 2);
						
						// Plain test domain with the raw character put in place of "--chr--"; it
						// is the input for the ACE conversion.
						string idnplain = this.testDomainBase.Replace("--chr--", System.Text.Encoding.Unicode.GetString(bytes,0,2)); // 1. Schritt 
						String resulthex="";
						for (int i=0; i < nameBytesUtf8.Length; i++)
						{
							// Percent-escapes each UTF-8 byte, e.g. C3 A9 gives "%C3%A9", so the
							// link contains only ASCII.
							resulthex+=System.Uri.HexEscape((char)nameBytesUtf8[i]);
						}

						// Three forms of the same domain fill the row: the percent-escaped link,
						// the HTML entity text, and the ACE form below.
						string idnplainhex = this.testDomainBase.Replace("--chr--", resulthex);
						string idnentity = this.testDomainBase.Replace("--chr--", "&#x"+objIDNATestdomCharInfo.GetUnicodeHex()+";");
						// Converts the domain label by label into its ACE form.
						string idnace = get_ace_string(idnplain);
						idnplain = get_ustring(idnace);
						
						string troddeven="tdinnereven";
						if(i2%2>0)
						{
							troddeven="tdinnerodd";
						}
						
						// Inner-row highlight in "show all" mode, for an entry from the right
						// charset whose group character is in the left charset.
						if(this.showAll=="1"&&isInRightCharset(objIDNATestdomCharInfo.GetUnicodeHex(),objCsRight)==true && isInLeftCharset(arrS1[0],objCsLeft)==true)
						{
							troddeven="tdinnerhighlightedinner";
						}
						
						sSectionTrSingleInner=sSectionTrSingleInner.Replace("<%idnchar%>","&#x"+objIDNATestdomCharInfo.GetUnicodeHex()+";").Replace("<%idnchardescription%>",objIDNATestdomCharInfo.GetDescription()).Replace("<%tdinnerclass%>",troddeven).Replace("<%testdomainidnlink%>",idnplainhex).Replace("<%testdomainidn%>",idnentity).Replace("<%testdomainace%>",idnace);
						sbTableRow.Append(sSectionTrSingleInner);
					}
				}
				// Inserts the joined inner rows into the group block; a group whose entries are
				// all filtered out still produces its outer block.
				rValue.Append(sSectionTrSingleOuter.Replace("<%idnccdtablepart%>",sbTableRow.ToString()));
			}
			return rValue.ToString();
		}

		
		/// <summary>
		/// Collects every request key that contains keyPrefix anywhere, keyed by the part after its
		/// last underscore; e.g. "chk_idnccd_0430" with value "x" adds "0430" → "x".
		/// </summary>
		private StringTable getSelectedIdnCCD(StringTable objRequParam, string keyPrefix)
		{
			StringTable objReqParam = new StringTable();
			for (int i=0; i < objRequParam.Count(); i++)
			{
				string rKey = objRequParam.GetKeyAt(i);
				int found=rKey.IndexOf(keyPrefix);
				if(found>=0)
				{			        						
					string rValue = objRequParam.Get(i);
					// With no underscore in the key, the whole key becomes the result key.
					string[] arrRkey=rKey.Split('_');
					string ssub=arrRkey[arrRkey.Length-1];
					objReqParam.Add(ssub,rValue);
				}
			}

			return objReqParam;
		}
		
		/// <summary>
		/// Collects the values of all keys that contain keyPrefix, mapping each value (a hex code)
		/// to its description in the loaded charsets.
		/// </summary>
		private StringTable getSelectedCS(StringTable objRequParam, string keyPrefix)
		{
			StringTable objReqParam = new StringTable();
			for (int i=0; i < objRequParam.Count(); i++)
			{
				string rKey = objRequParam.GetKeyAt(i);
				int found=rKey.IndexOf(keyPrefix);
				if(found>=0)
				{			        						
					string rValue = objRequParam.Get(i);
					// The description is looked up in all loaded charsets, not only in the one
					// shown.
					string resv=charsets.FindDescription(rValue);
					objReqParam.Add(rValue,resv);
				}
			}

			return objReqParam;
		}
		
		/// <summary>
		/// Converts an ACE domain back to Unicode, one label at a time. Labels containing "xn--"
		/// lose that prefix and are decoded with process_ace, whose output is read as UTF-16LE;
		/// other labels are copied unchanged.
		/// </summary>
		private string get_ustring(string domain)
		{
			string rValue=domain;
			StringBuilder objSb = new StringBuilder();
			GarlaDor.Dns.IdnConverter objIdnAFull = new GarlaDor.Dns.IdnConverter();
			string[] labels=domain.Split('.');
			string status="";
			for(int i = 0; i < labels.Length;i++)
			{
				if(labels[i].IndexOf("xn--")>=0)
				{
					string sLabel=labels[i].Replace("xn--","");
					byte[] convLabel= convert_http_string_to_binary(sLabel);
					status=status+labels[i]+".";
					byte[] result3 =  objIdnAFull.process_ace(convLabel);
					// Each decoded label is followed by a dot; the trailing dot is trimmed after
					// the loop.
					objSb.Append(Encoding.Unicode.GetString(result3,0,result3.Length));
					objSb.Append(".");
				}
				else
				{
					convert_http_string_to_binary(labels[i]);
					status=status+labels[i]+".";
					objSb.Append(labels[i]);
					objSb.Append(".");
				}
			}
			rValue=status.TrimEnd('.');
			rValue=objSb.ToString().TrimEnd('.');
			return rValue;
		}

		/// <summary>
		/// Returns the UTF-8 bytes of the text, or null for null input.
		/// </summary>
		private byte[] convert_http_string_to_binary(string text)
		{
			byte[] rValue=null;
			if(text!=null)
			{
				rValue=Encoding.UTF8.GetBytes(text);
			}
			return rValue;
		} 

		/// <summary>
		/// Encodes a domain to ACE form label by label. Each label is turned into UTF-8 bytes and
		/// passed through the converter's process_requested_lable and process_idn steps, and the
		/// result is decoded as UTF-8. The labels are then joined again with dots.
		/// </summary>
		private string get_ace_string(string domain)
		{
			string rValue=domain;
			StringBuilder objSb = new StringBuilder();
			GarlaDor.Dns.IdnConverter objIdnAFull = new GarlaDor.Dns.IdnConverter();
			string[] labels=domain.Split('.');
			for(int i = 0; i < labels.Length;i++)
			{
				// A null label is not possible here, because Split never yields null elements.
				byte[] convLabel= convert_http_string_to_binary(labels[i]);

				convLabel = objIdnAFull.process_requested_lable(0,convLabel,(uint)convLabel.Length);				
				// group punycode:
				byte[] notation = objIdnAFull.process_idn(convLabel);
				objSb.Append(get_string_from_byte(notation));
				objSb.Append(".");
			}
			rValue=objSb.ToString().TrimEnd('.');
			return rValue;
		}

		/// <summary>
		/// Decodes bytes as UTF-8; null input gives an empty string, so one empty label does not
		/// stop the join.
		/// </summary>
		private string get_string_from_byte(byte[] data)
		{
			string rValue="";
			if(data!=null)
			{
				rValue=Encoding.UTF8.GetString(data);
			}
			return rValue;
		} 
		#endregion		
	}
}
