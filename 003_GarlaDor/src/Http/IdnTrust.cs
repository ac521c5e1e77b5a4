using System.Text;
using GarlaDor.Common;
using GarlaDor.Configuration;

namespace GarlaDor.Http
{
    /// <summary>
    ///     The idntrust class, beloging to trusted objects in a specific
    ///     device. e.g.: device ~rtl~ may lead to trust char font, etc.
    /// </summary>
    public class IdnTrust
    {
        /// <summary>
        /// Only the name/config constructor sets this. With the single-value constructor it stays
        /// null, and ParseTrusts then ends in its catch.
        /// </summary>
        private StringTable config = null;

        /// <summary>
        ///     the device as the name of the trust
        /// </summary>
        private string name = "";

        /// <summary>
        ///     the container of trusted objects
        /// </summary>
        private MessageList values = null;

        /// <summary>
        /// &lt;%name%&gt; is replaced with the escaped trust name in ToXml.
        /// </summary>
        private string trustOpenTag = "<idntrust name=\"<%name%>\">\n";

        /// <summary>
        ///     strings regarding xml uage
        /// </summary>
        private string propertiesOpenTag = "<properties>\n";

        private string propertyTag = "<property key=\"<%key%>\" value=\"<%value%>\" />\n";
        private string propertiesCloseTag = "</properties>\n";

        private string trustCloseTag = "</idntrust>\n\n";
        private IdnTrust()
        {
        }


        /// <summary>
        ///     Constructor for the IdnTrust. The trusted values are
        ///     taken from the passed configuration when ParseTrusts()
        ///     is called.
        /// </summary>
        public IdnTrust(string name,
            StringTable objConfig)
        {
            // values starts empty and is filled only by ParseTrusts.
            config = objConfig;
            this.name = name;
            values = new MessageList();
        }


        /// <summary>
        ///     Constructor for the IdnTrust. Using this constructor
        ///     creates the IdnTrust with a single trusted value.
        /// </summary>
        public IdnTrust(string name,
            string value)
        {
            this.name = name;
            values = new MessageList();
            values.Add(value);
        }


        /// <summary>
        ///     Verifies if the object passed by the parameter
        ///     is somehow identified in the IdnTrust.
        /// </summary>
        /// <param name="value">anything passed, e.g.: 0x0081</param>
        /// <returns>true, if the value is found</returns>
        public bool ContainsValue(string value)
        {
            return values.Contains(value);
        }


        /// <summary>
        ///     Checks if the device ident. name and the trusted
        ///     container object are filled up.
        /// </summary>
        /// <returns>true, if both are filled up</returns>
        public bool IsValid()
        {
            bool rslt = false;

            // A trust with an empty name or no values is invalid, and MergeTrust ignores it.
            if ((name.Length > 0) && (values.Count() > 0))
            {
                rslt = true;
            }

            return rslt;
        }


        /// <summary>
        ///     Deletes the defined object in the IdnTrust.
        /// </summary>
        /// <param name="value">anything passed, e.g.: ~rtl~</param>
        public void RemoveValue(string value)
        {
            values.Delete(value);
        }


        public string GetName()
        {
            return name;
        }


        public int GetValueCount()
        {
            return values.Count();
        }


        public string GetValue(int index)
        {
            string rslt = "";

            // An index past the end yields an empty string instead of throwing.
            if (index < values.Count())
            {
                rslt = (string) values.Get(index);
            }

            return rslt;
        }


        /// <summary>
        ///     Merges the actual IdnTrust with another IdnTrust.
        /// </summary>
        /// <param name="objIdnTrust">an initialized IdnTrust object</param>
        public void MergeFrom(IdnTrust objIdnTrust)
        {
            if (objIdnTrust != null)
            {
                // Values already present are skipped; new ones are appended in the other trust's
                // order.
                for (int i = 0; i < objIdnTrust.GetValueCount(); i++)
                {
                    string str = objIdnTrust.GetValue(i);
                    if (!values.Contains(str))
                    {
                        values.Add(str);
                    }
                }
            }
        }


        /// <summary>
        ///     Takes all idntrust entries of the configuration as trusted values.
        /// </summary>
        public ResultBase ParseTrusts()
        {
            ResultBase _hr = new SuccessResult();
            ErrorList err_node = new ErrorList();

            try
            {
                for (int i = 0; i < config.Count(); i++)
                {
                    string value, key = config.GetKeyAt(i);
                    // Any key containing "idntrust" counts, e.g. "idntrust1" or "idntrust12",
                    // matching the keys ToXml writes. Values are added without a duplicate check,
                    // so a second call repeats them.
                    if (key.IndexOf("idntrust") >= 0)
                    {
                        value = config.Get(i);
                        values.Add(value);
                    }
                }
            }
            catch (System.Exception ex)
            {
                err_node.Add(ErrorCatalog.GetError("CIdnTrust.Init",
                    ex.Message + ";" + FormatContext("Trust Object:--s1--",
                        name, "")));
            }

            if (err_node.Count() > 0) _hr = new ErrorList(err_node);

            return _hr;
        }


        public string ToXml()
        {
            StringBuilder rslt = new StringBuilder();

            // A trust without values produces an empty string and so disappears from the saved
            // file.
            if (values.Count() > 0)
            {
                //<idntrust name="~ltr~">
                rslt.Append("\n\t" + trustOpenTag.Replace("<%name%>",
                    System.Security.SecurityElement.Escape(name)));

                //		<properties>			
                rslt.Append("\n\t\t" + propertiesOpenTag);

                //			<property key="property1" value="trusted!" />
                for (int i = 0; i < values.Count(); i++)
                {
                    // Keys are renumbered from 1 on every save; three values become idntrust1 to
                    // idntrust3, whatever their keys were when loaded.
                    int _nr = i + 1;
                    string _key = "idntrust" + _nr.ToString();
                    string _val = (string) values.Get(i);

                    // Only the value is escaped; the key is generated here and holds no markup
                    // characters.
                    rslt.Append("\n\t\t\t" + propertyTag.Replace("<%key%>",
                                                 _key)
                                             .Replace("<%value%>",
                                                 System.Security.SecurityElement.Escape(_val)));
                }

                // 		</properties>
                rslt.Append("\n\t\t" + propertiesCloseTag);

                rslt.Append("\n\t" + trustCloseTag);
            }

            return rslt.ToString();
        }


        /// <summary>
        /// Root node idntrusts; each idntrust node is keyed by its name attribute and carries
        /// key/value pairs from its property children.
        /// </summary>
        public static XmlParser CreateSchema()
        {
            XmlParser encNode = new XmlParser();

            encNode.AddBaseNode("idntrusts");
            encNode.AddPrimaryKey("idntrust",
                "name");
            encNode.AddKeyValueNode("properties",
                "property");

            return encNode;
        }

        private string FormatContext(string context,
            string s1,
            string s2)
        {
            string _contxt = "CONTEXT: ";
            try
            {
                context = context.Replace("--s1--",
                    s1);
                context = context.Replace("--s2--",
                    s2);
                _contxt += context;
            }
            catch (System.Exception ex)
            {
            }

            _contxt += " ";
            return _contxt;
        }
    }
}
