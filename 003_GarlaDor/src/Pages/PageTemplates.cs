/*
 * Holds page text as public string fields: two alternative CSS blocks for a page header and three
 * XHTML page starts. Both CSS blocks style the same selectors, div#header with its logo,
 * logo_warning, logows and logows_warning children, so either can fill a page's <%styles%> token.
 * Tokens of the form <%name%> mark the spots to fill. Nothing in this class replaces them, so each
 * field holds its tokens as written. The config and warning page starts lay out the header as one
 * table row with a logo cell and a logows cell.
 */
namespace GarlaDor.Pages
{
	public class PageTemplates
	{
		/// <summary>
		/// Image variant: each logo box shows a background picture from a &lt;%..._source%&gt;
		/// token, and text-indent:-9999px with overflow:hidden keeps the link text out of view.
		/// Hover rules swap to the matching active token, for example logo_source to
		/// logo_source_active, and the warning boxes use their own logo_warning and logows_warning
		/// tokens. The 958px header width holds a 335px logo box beside a 623px logows box (335 +
		/// 623 = 958), and the 108px boxes fit inside the 110px header height.
		/// </summary>
		public string ImageHeaderStyles = @"

/*
 *
 * HEADER BEGIN
 *
 */

div#header 
{
	color:#000000;
	position:relative;
	text-align:left;
	height:110px;
	margin:0 auto;
	padding:0 1px;
	background:#FFFFFF;
	width:958px;
}

div#header div#logo
{
	margin:0;
	display:block;
	width:335px;
	height:108px;
	background:url(<%logo_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}







div#header  div#logo h1, div#header  div#logo h1 a {

	margin:0;
	display:block;
	width:335px;
	height:108px;
	background:url(<%logo_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}

div#header  div#logo h1 a:hover{ 


	margin:0;
	display:block;
	width:335px;
	height:108px;
	background:url(<%logo_source_active%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;


	 }
	 
	 
	 
	 
	 

div#header div#logo_warning
{
	margin:0;
	display:block;
	width:335px;
	height:108px;
	background:url(<%logo_warning_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}

div#header  div#logo_warning h1, div#header  div#logo_warning h1 a {

	margin:0;
	display:block;
	width:335px;
	height:108px;
	background:url(<%logo_warning_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}

div#header  div#logo_warning h1 a:hover{ 


	margin:0;
	display:block;
	width:335px;
	height:108px;
	background:url(<%logo_warning_source_active%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;


	 }	 
	 




div#header div#logows
{
	margin:0;
	display:block;
	width:623px;
	height:108px;
	background:url(<%logows_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}


div#header  div#logows h2, div#header  div#logows h2 a {

	margin:0;
	display:block;
	width:623px;
	height:108px;
	background:url(<%logows_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}

div#header  div#logows h2 a:hover{ 


	margin:0;
	display:block;
	width:623px;
	height:108px;
	background:url(<%logows_source_active%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;


	 }
	 
	 
	 

div#header div#logows_warning
{
	margin:0;
	display:block;
	width:623px;
	height:108px;
	background:url(<%logows_warning_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}


div#header  div#logows_warning h2, div#header  div#logows_warning h2 a {

	margin:0;
	display:block;
	width:623px;
	height:108px;
	background:url(<%logows_warning_source%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;

}

div#header  div#logows_warning h2 a:hover{ 


	margin:0;
	display:block;
	width:623px;
	height:108px;
	background:url(<%logows_warning_source_active%>) top right no-repeat;
	overflow:hidden;
	text-indent:-9999px;
	text-decoration:none;


	 }
	 
	 


/*
 *
 * HEADER ENDE
 *
 */
			";
		/// <summary>
		/// Text variant: the same selectors and box sizes as ImageHeaderStyles but no image tokens,
		/// so the link text itself shows, centered and bold, at 24px in the logo boxes and 16px in
		/// the logows boxes. Hover changes only the color, from #000066 to #dce0e7, and the warning
		/// rules repeat the normal ones, so normal and warning headers look alike in this variant.
		/// </summary>
		public string TextHeaderStyles = @"

/*
 *
 * HEADER BEGIN
 *
 */

div#header 
{
	color:#000000;
	position:relative;
	text-align:left;
	height:110px;
	margin:0 auto;
	padding:0 1px;
	background:#FFFFFF;
	width:958px;
}

div#header div#logo
{
	margin:0;
	display:block;
	width:335px;
	height:108px;
	text-decoration:none;
	font-size:24px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}







div#header  div#logo h1, div#header  div#logo h1 a {

	margin:0;
	display:block;
	width:335px;
	height:108px;
	text-decoration:none;
	font-size:24px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}

div#header  div#logo h1 a:hover{ 


	margin:0;
	display:block;
	width:335px;
	height:108px;
	text-decoration:none;
	font-size:24px;
	color:#dce0e7;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;

	 }
	 
	 
	 
	 
	 

div#header div#logo_warning
{
	margin:0;
	display:block;
	width:335px;
	height:108px;
	text-decoration:none;
	font-size:24px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}

div#header  div#logo_warning h1, div#header  div#logo_warning h1 a {

	margin:0;
	display:block;
	width:335px;
	height:108px;
	text-decoration:none;
	font-size:24px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}

div#header  div#logo_warning h1 a:hover{ 


	margin:0;
	display:block;
	width:335px;
	height:108px;
	text-decoration:none;
	font-size:24px;
	color:#dce0e7;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;

	 }	 
	 




div#header div#logows
{
	margin:0;
	display:block;
	width:623px;
	height:108px;
	text-decoration:none;
	font-size:16px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}


div#header  div#logows h2, div#header  div#logows h2 a {

	margin:0;
	display:block;
	width:623px;
	height:108px;
	text-decoration:none;
	font-size:16px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}

div#header  div#logows h2 a:hover{ 


	margin:0;
	display:block;
	width:623px;
	height:108px;
	text-decoration:none;
	font-size:16px;
	color:#dce0e7;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
	 }
	 
	 
	 

div#header div#logows_warning
{
	margin:0;
	display:block;
	width:623px;
	height:108px;
	text-decoration:none;
	font-size:16px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}


div#header  div#logows_warning h2, div#header  div#logows_warning h2 a {

	margin:0;
	display:block;
	width:623px;
	height:108px;
	text-decoration:none;
	font-size:16px;
	color:#000066;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
}

div#header  div#logows_warning h2 a:hover{ 


	margin:0;
	display:block;
	width:623px;
	height:108px;
	text-decoration:none;
	font-size:16px;
	color:#dce0e7;
	vertical-align:middle;
	text-align:center;
	font-weight:bold;
	 }
	 
	 


/*
 *
 * HEADER ENDE
 *
 */
			";
		/// <summary>
		/// Document start only: the head holds the charset and expiry meta tags and puts
		/// &lt;%styles%&gt; inside an HTML comment within the style element, and the body opens
		/// with whatever replaces &lt;%header_logo_html%&gt;. The body and html elements are left
		/// open, so code building a full page from it has to append the content and closing tags.
		/// </summary>
		public string BasePageTemplate = @"
<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
	<html xmlns=""http://www.w3.org/1999/xhtml"">
		 <head>
		<title>IdnWebShield</title>
		<meta http-equiv=""content-type"" content=""text/html; charset=iso-8859-1"" />
		<meta http-equiv=""content-style-type"" content=""text/css"" />
		<meta http-equiv=""expires"" content=""0"" /> 
		<meta name=""keywords"" content=""Phishing, Spoofing protection"" />
		<meta name=""description"" content=""IdnWebShield Configuration"" />
		<meta name=""author"" content=""john.doe@mail.example"" />
		<meta name=""publisher"" content=""John Doe"" />
		<meta name=""audience"" content=""all"" />
		<meta name=""copyright"" content=""copyright 2006 John Doe, Example Company"" /> 
		<meta name=""page-topic"" content=""headline"" /> 
		<meta name=""robots"" content=""index,follow"" />

		<style type=""text/css"">
			 <!--
		<%styles%>
		-->
		</style>


		</head>

		<body>

		<%header_logo_html%>
";
		/// <summary>
		/// Config page start: the same head as BasePageTemplate, with the header markup written out
		/// instead of a token. Each link opens a new window through target _blank and takes its
		/// address and text from the logo_target and logo_text or logows_target and logows_text
		/// tokens. The h1 and h2 inside the divs with ids logo and logows are the elements the
		/// header CSS selects. Like the base template, it ends without closing body or html.
		/// </summary>
		public string ConfigPageTemplate = @"

<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
	<html xmlns=""http://www.w3.org/1999/xhtml"">
		 <head>
		<title>IdnWebShield Configuration</title>
		<meta http-equiv=""content-type"" content=""text/html; charset=iso-8859-1"" />
		<meta http-equiv=""content-style-type"" content=""text/css"" />
		<meta http-equiv=""expires"" content=""0"" /> 
		<meta name=""keywords"" content=""Phishing, Spoofing protection"" />
		<meta name=""description"" content=""IdnWebShield Configuration"" />
		<meta name=""author"" content=""john.doe@mail.example"" />
		<meta name=""publisher"" content=""John Doe"" />
		<meta name=""audience"" content=""all"" />
		<meta name=""copyright"" content=""copyright 2006 John Doe, Example Company"" /> 
		<meta name=""page-topic"" content=""headline"" /> 
		<meta name=""robots"" content=""index,follow"" />

		<style type=""text/css"">
			 <!--
		<%styles%>
		-->
		</style>


		</head>

		<body>

		<div id=""header"">
			 <table cellpadding=0 cellspacing=0 border=0 ID=""Table1"">
		<tr>
		<td>
		<div id=""logo"">
			 <h1> <a target=""_blank"" href=""<%logo_target%>""><%logo_text%></a></h1>
	
		</div>
		</td>
		<td>
		<div id=""logows"">
			 <h2><a target=""_blank"" href=""<%logows_target%>""><%logows_text%></a></h2>
	
		</div>
		</td>
		</tr>
		</table>
		</div>

";
		/// <summary>
		/// Warning page start: the same markup as ConfigPageTemplate with only the tokens changed,
		/// for example &lt;%logo_warning_target%&gt; instead of &lt;%logo_target%&gt;. The div ids
		/// stay logo and logows, so these links take the logo and logows CSS rules, not the
		/// logo_warning and logows_warning ones.
		/// </summary>
		public string WarningPageTemplate = @"

<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
	<html xmlns=""http://www.w3.org/1999/xhtml"">
		 <head>
		<title>IdnWebShield Warning</title>
		<meta http-equiv=""content-type"" content=""text/html; charset=iso-8859-1"" />
		<meta http-equiv=""content-style-type"" content=""text/css"" />
		<meta http-equiv=""expires"" content=""0"" /> 
		<meta name=""keywords"" content=""Phishing, Spoofing protection"" />
		<meta name=""description"" content=""IdnWebShield Warning"" />
		<meta name=""author"" content=""john.doe@mail.example"" />
		<meta name=""publisher"" content=""John Doe"" />
		<meta name=""audience"" content=""all"" />
		<meta name=""copyright"" content=""copyright 2006 John Doe, Example Company"" /> 
		<meta name=""page-topic"" content=""headline"" /> 
		<meta name=""robots"" content=""index,follow"" />

		<style type=""text/css"">
			 <!--
		<%styles%>
		-->
		</style>


		</head>

		<body>

		<div id=""header"">
			 <table cellpadding=0 cellspacing=0 border=0 ID=""Table1"">
		<tr>
		<td>
		<div id=""logo"">
			 <h1> <a target=""_blank"" href=""<%logo_warning_target%>""><%logo_warning_text%></a></h1>
	
		</div>
		</td>
		<td>
		<div id=""logows"">
			 <h2><a target=""_blank"" href=""<%logows_warning_target%>""><%logows_warning_text%></a></h2>
	
		</div>
		</td>
		</tr>
		</table>
		</div>

";

	}
}
