/*
 * Keeps named IdnTrust entries, each a list of trusted values, that are read from and written to
 * one XML file. LoadTrusts remembers the path and does one of two things. It parses an existing
 * file through the IdnTrust schema, which hands each node to LoadFile(string, StringTable), and
 * then lets every trust collect its values; if the file is missing, it creates it. AddIdnCCDTrust
 * and DeleteTrusts reload a fresh copy from that path, change it and save it back. They therefore
 * need LoadTrusts to have run first, and they leave this instance's entries unchanged.
 */
using System.Text;
using GarlaDor.Common;
using GarlaDor.Configuration;

namespace GarlaDor.Http
{
    /// <summary>
    ///     Zusammenfassung für CIdnTrusts.
    /// </summary>
    public class IdnTrusts : IXmlDataSetLoader
    {
        /// <summary>
        /// Maps trust name to IdnTrust; the code reads it both by name and by position.
        /// </summary>
        private ObjectDictionary trusts = null;

        /// <summary>
        ///     The full path name to the Trust Data File
        /// </summary>
        private string trustFilePath = "";

        /// <summary>
        ///     strings regarding xml uage
        /// </summary>
        private string xmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n";
        /// <summary>
        /// Root tags enclosing the per-trust fragments written by SaveTrusts.
        /// </summary>
        private string rootOpenTag = "<idntrusts>\n";
        private string rootCloseTag = "</idntrusts>";

        public IdnTrusts()
        {
            trusts = new ObjectDictionary();
        }

        public ResultBase LoadTrusts(string filePath)
        {
            ResultBase rslt = new SuccessResult();
            ErrorList errs = new ErrorList();

            // Stored before the existence check, so a later add or delete uses this path even when
            // loading failed.
            trustFilePath = filePath;

            if (System.IO.File.Exists(filePath))
            {
                /// read xml node
                ResultBase hr = ParseXml(filePath,
                    IdnTrust.CreateSchema());
                if (hr.IsValid())
                {
                    // ParseTrusts runs for each trust after the whole file is read; failures are
                    // collected and the loop goes on.
                    for (int i = 0; i < trusts.Count(); i++)
                    {
                        IdnTrust cc = (IdnTrust) trusts.Get(i);
                        hr = cc.ParseTrusts();
                        if (!hr.IsValid())
                        {
                            errs.Add(hr.Error());
                        }
                    }
                }
                else
                {
                    errs.Add(hr.Error());
                }
            }
            else
            {
                // A missing file is created holding the current trusts (none on a fresh instance);
                // the save result does not affect the returned value, so the load still reports
                // success.
                SaveTrusts(filePath);
            }

            if (errs.Count() > 0)
            {
                rslt = new ErrorList(errs);
            }

            return rslt;
        }


        public ResultBase ParseXmlString(string xml,
            IXmlDataSetLoader objXml2Ds)
        {
            return null;
        }


        public ResultBase ParseXml(string filePath,
            IXmlDataSetLoader objXml2Ds)
        {
            return objXml2Ds.ParseXml(filePath, this);
        }

        /// <summary>
        /// Loader callback: one IdnTrust per node name, keeping its attribute table for the later
        /// ParseTrusts call.
        /// </summary>
        public void LoadFile(string nodeName,
            StringTable oStrColl)
        {
            IdnTrust idnTRU = new IdnTrust(nodeName,
                oStrColl);
            trusts.Add(nodeName,
                idnTRU);
        }


        public int Count()
        {
            return trusts.Count();
        }


        public IdnTrust GetTrust(int index)
        {
            IdnTrust rsl = null;

            // An index at or beyond Count() returns null.
            if (index < Count())
            {
                rsl = (IdnTrust) trusts.Get(index);
            }

            return rsl;
        }


        public IdnTrust GetTrust(string name)
        {
            IdnTrust rsl = null;

            // An unknown name returns null instead of throwing.
            if (trusts.Contains(name))
            {
                rsl = (IdnTrust) trusts.Get(name);
            }

            return rsl;
        }


        /// <summary>
        ///     Adds a trusted value to the idn trust configuration and
        ///     writes the configuration back into the trust data file.
        /// </summary>
        /// <param name="name">the key, e.g.: mycompany</param>
        /// <param name="value">the import, e.g.: www.example.com</param>
        /// <returns>the result of the operation</returns>
        public ResultBase AddIdnCCDTrust(string name,
            string value)
        {
            ResultBase _hr = new SuccessResult();

            try
            {
                IdnTrusts _idnTrusts = new IdnTrusts();

                // Works on a freshly loaded copy, so the saved file reflects the file's current
                // content plus this value.
                _hr = _idnTrusts.LoadTrusts(trustFilePath);
                if (_hr.IsValid())
                {
                    IdnTrust hlp = new IdnTrust(name,
                        value);

                    // An existing trust of that name takes the value only if it is not already
                    // present: e.g. values ["a"] plus "b" become ["a", "b"], while ["a"] plus "a"
                    // stay ["a"]. Otherwise the one-value trust is added through MergeTrust, which
                    // skips it when the name is empty.
                    IdnTrust origin = _idnTrusts.GetTrust(name);
                    if (origin != null)
                    {
                        origin.MergeFrom(hlp);
                    }
                    else
                    {
                        origin = hlp;
                        _idnTrusts.MergeTrust(origin);
                    }

                    _hr = _idnTrusts.SaveTrusts(trustFilePath);
                }

            }
            catch (System.Exception ex)
            {
                _hr = IdnErrorProvider.GetError("CIdnTrusts.AddIdnCCDTrust",
                    ex.Message);
            }

            return _hr;
        }


        /// <summary>
        ///     Updates the idn char collision char configuration. Applies on
        ///     configuration.
        /// </summary>
        /// <param name="objIdnCCdTrusts">a collection with configuration informations</param>
        /// <returns>the result of the operation</returns>
        public ResultBase DeleteTrusts(StringTable objIdnCCdTrusts)
        {
            ResultBase _hr = new SuccessResult();

            try
            {
                IdnTrusts _idnTrusts = new IdnTrusts();

                _hr = _idnTrusts.LoadTrusts(trustFilePath);
                if (_hr.IsValid())
                {
                    // Each table value names the trust and each key is the value to remove from
                    // it; e.g. key "v1" with value "t1" removes "v1" from trust "t1". Pairs that
                    // are not present are ignored.
                    int iLimit = objIdnCCdTrusts.Count();
                    for (int i = 0; i < iLimit; i++)
                    {
                        if (_idnTrusts.ContainsTrust(objIdnCCdTrusts.Get(i),
                            objIdnCCdTrusts.GetKeyAt(i)))
                        {
                            IdnTrust origin = _idnTrusts.GetTrust(objIdnCCdTrusts.Get(i));
                            origin.RemoveValue(objIdnCCdTrusts.GetKeyAt(i));
                        }
                    }

                    // The copy is saved even if nothing was removed, and the save result is
                    // returned.
                    _hr = _idnTrusts.SaveTrusts(trustFilePath);
                }
            }
            catch (System.Exception ex)
            {
                _hr = IdnErrorProvider.GetError("CIdnTrusts.DeleteIdnCCDTrusts",
                    ex.Message);
            }

            return _hr;
        }


        /// <summary>
        /// Null trusts and those failing IsValid (empty name or no values) are ignored; a known
        /// name merges its values without duplicates, otherwise the passed object is stored under
        /// its name.
        /// </summary>
        public void MergeTrust(IdnTrust objIdnTrust)
        {
            if (objIdnTrust != null)
            {
                if (objIdnTrust.IsValid())
                {
                    string key = objIdnTrust.GetName();
                    if (trusts.Contains(key))
                    {
                        IdnTrust origin = (IdnTrust) trusts.Get(key);
                        origin.MergeFrom(objIdnTrust);
                    }
                    else
                    {
                        trusts.Add(key,
                            objIdnTrust);
                    }
                }
            }
        }


        /// <summary>
        ///     Saves all idn trusts into an xml file.
        /// </summary>
        /// <param name="filePath">the full path name of the xml file</param>
        public ResultBase SaveTrusts(string filePath)
        {
            ResultBase hr = new SuccessResult();

            try
            {
                /// Build a string with xml attribute nodes
                /// it will be written into a file...
                StringBuilder _sb = new StringBuilder();
                _sb.Append(xmlHeader);
                _sb.Append(rootOpenTag);

                // Trusts with no values produce an empty ToXml fragment, so they disappear from
                // the saved file.
                int _size = trusts.Count();
                for (int i = 0; i < _size; i++)
                {
                    IdnTrust trj = (IdnTrust) trusts.Get(i);
                    _sb.Append(trj.ToXml());
                }

                _sb.Append(rootCloseTag);

                // The file is deleted first, so OpenOrCreate begins with an empty file and no
                // stale bytes trail the new content.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                /// Write the file and that's it...
                using System.IO.FileStream fout = new System.IO.FileStream(filePath,
                    System.IO.FileMode.OpenOrCreate,
                    System.IO.FileAccess.Write);

                // StreamWriter(Stream) writes UTF-8, as the header declares; closing the writer
                // flushes it, and the using declaration disposes fout again at the end of the
                // block.
                System.IO.StreamWriter writer = new System.IO.StreamWriter(fout);
                writer.Write(_sb.ToString());
                writer.Close();
                fout.Close();
            }
            catch (System.Exception ex)
            {
                hr = ErrorCatalog.GetError("CIdnTrusts.Backup",
                    ex.Message + ";" + FormatContext("Trust SaveTrusts File:--s1--",
                        filePath, ""));
            }

            return hr;
        }


        /// <summary>
        ///     Verifies if an IdnCCD merge process is necessary
        /// </summary>
        /// <param name="name">a string, e.g.: 0x0081</param>
        /// <param name="value">a string, e.g.: mycompany</param>
        /// <returns>true if verified</returns>
        public bool ContainsTrust(string name,
            string value)
        {
            // True only when the named trust exists and holds the value; an unknown name gives
            // false without checking any values.
            bool rslt = false;

            if (trusts.Contains(name))
            {
                IdnTrust trj = (IdnTrust) trusts.Get(name);
                rslt = trj.ContainsValue(value);
            }

            return rslt;
        }

        /// <summary>
        /// Replaces the --s1-- and --s2-- placeholders, prefixes "CONTEXT: " and appends a trailing
        /// space; e.g. s1 "t.xml" in "Trust SaveTrusts File:--s1--" gives "CONTEXT: Trust
        /// SaveTrusts File:t.xml ".
        /// </summary>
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
